/*
 * Contract for operation types. It searches or looks up by code within a range given by rangeIndex
 * and rangeValue, and lists the types for sales, transfers, charges and purchases.
 */
using Entities.SAINTEntities;

namespace Repository.SAOPERRepository
{
    public interface ISAOPERRepository
    {
        /// <summary>
        /// Filtered and paged by skip within the given range.
        /// </summary>
        Task<(ICollection<SAOPEREntity>, bool, string)> SearchWithFilter(int rangeIndex, int rangeValue, string filter, int skip);
        Task<(SAOPEREntity, bool, string)> GetByCodOper(int rangeIndex, int rangeValue, string codOper);
        Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForSales();
        Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForTransfers();
        Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForChargeAndDischarge();
        Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForPurchases();
    }
}
