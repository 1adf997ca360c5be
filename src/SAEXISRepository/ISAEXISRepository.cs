/*
 * Contract for stock levels per warehouse and branch. It moves merchandise between locations,
 * charges or discharges it, and changes the committed amount.
 */
using Entities.APPDtos;

namespace Repository.SAEXISRepository
{
    public interface ISAEXISRepository
    {
        Task<(ICollection<SearchWarehouseDto> Data, bool Success, string ErrorMessage)> GetAllWarehousesInformationByCodProdAndBranchID(string codProd, int branchID);
        /// <summary>
        /// Moves quantity from codUbicF to codUbicT on dateI; itIsUnity is passed through as an
        /// Int16.
        /// </summary>
        Task TransferMerchandise(string codprod, decimal quantity, string codUbicF, string codUbicT, DateTime dateI, Int16 itIsUnity);
        /// <summary>
        /// Takes stock out of a single location only.
        /// </summary>
        Task DischargeMerchandise(string codprod, decimal quantity, string codUbicF, DateTime dateI, Int16 itIsUnity);
        /// <summary>
        /// Adds stock to a single location only.
        /// </summary>
        Task ChargeMerchandise(string codprod, decimal quantity, string codUbicT, DateTime dateI, Int16 itIsUnity);
        Task ModifyCommittedAmount(string codprod, decimal quantity, string codUbic);
        Task<decimal> GetCurrentExistenceByBranchID(string codProd, int branchID);
        /// <summary>
        /// The only existence reads that are synchronous, next to GetCurrentExistenceUnd and
        /// GetCurrentExistanceByBranchs.
        /// </summary>
        decimal GetCurrentExistence(string codProd, string codUbic);
        decimal GetCurrentExistenceUnd(string codProd, string codUbic);
        decimal GetCurrentExistanceByBranchs(string codProd, int branchID);
    }
}
