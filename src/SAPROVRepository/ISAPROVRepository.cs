using Entities.SAINTEntities;

namespace Repository.SAPROVRepository
{
    /// <summary>
    /// Suppliers.
    /// </summary>
    public interface ISAPROVRepository
    {
        /// <summary>
        /// Paged with skip and take. The int is the total count.
        /// </summary>
        Task<(ICollection<SAPROVEntity>, int, bool, string)> GetAllWithFilterAsync(string filter, bool onlyWithBalance, int skip, int take);
        /// <summary>
        /// Looks up one supplier by code.
        /// </summary>
        Task<(SAPROVEntity, bool, string)> GetByCodProvAsync(string codProv);
        Task<(bool, string)> DeleteAsync(string codProv);
        Task<(bool, string)> AddAsync(SAPROVEntity provider);
    }
}
