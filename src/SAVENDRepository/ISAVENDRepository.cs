/*
 * Contract for sellers: lookup by codVend and filtered paged search with count.
 */
using Entities.SAINTEntities;

namespace Repository.SAVENDRepository
{
    public interface ISAVENDRepository
    {
        Task<(SAVENDEntity entity, bool success, string message)> GetSellerByCodVend(string codVend);
        Task<(ICollection<SAVENDEntity> savendCollection, int count, bool success, string message)> GetAllSellersWithFilterAsync(string filter, int skip);
    }
}
