using Entities.SAINTEntities;

namespace Repository.SAVENDRepository
{
    /// <summary>
    /// Sellers.
    /// </summary>
    public interface ISAVENDRepository
    {
        Task<(SAVENDEntity, bool, string)> GetSellerByCodVend(string codVend);
        /// <summary>
        /// Paged by skip. The int is the total count.
        /// </summary>
        Task<(ICollection<SAVENDEntity>, int, bool, string)> GetAllSellersWithFilterAsync(string filter, int skip);
    }
}
