/*
 * Contract for providers: paged filtered search with total count, lookup, add and delete.
 */
using Entities.SAINTEntities;

namespace Repository.SAPROVRepository
{
    public interface ISAPROVRepository
    {
        Task<(ICollection<SAPROVEntity> Data, int TotalCount, bool success, string errorMessage)> GetAllWithFilterAsync(string filter, bool onlyWithBalance, int skip, int take);
        Task<(SAPROVEntity provider, bool success, string errorMessage)> GetByCodProvAsync(string codProv);
        /// <summary>
        /// Returns a success flag and message rather than throwing.
        /// </summary>
        Task<(bool AccessSuccesfull, string ErrorMesage)> DeleteAsync(string codProv);
        Task<(bool success, string errorMessage)> AddAsync(SAPROVEntity provider);
    }
}
