/*
 * Contract for warehouses: active ones paged by filter, active ones by branch, and lookup by code.
 */
using Entities.SAINTEntities;
using System.Collections.ObjectModel;

namespace Repository.SADEPORepository
{
    public interface ISADEPORepository
    {
        /// <summary>
        /// BulkNumber is returned next to the page selected by skip and filter.
        /// </summary>
        Task<(ObservableCollection<SADEPOEntity> Warehouses, int BulkNumber)> GetAllActiveWarehouses(int skip, string filter);
        Task<(ObservableCollection<SADEPOEntity> Collection, bool Success, string ErrorMessage)> GetAllActiveWarehousesByBranchID(int branchID);
        Task<(SADEPOEntity Item, bool Success, string ErrorMessage)> SearchByCodDepo(string codDepo);
    }
}
