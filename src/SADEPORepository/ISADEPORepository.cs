using Entities.SAINTEntities;
using System.Collections.ObjectModel;

namespace Repository.SADEPORepository
{
    /// <summary>
    /// Warehouses (SADEPO).
    /// </summary>
    public interface ISADEPORepository
    {
        /// <summary>
        /// Paged by skip. The int is the total count.
        /// </summary>
        Task<(ObservableCollection<SADEPOEntity>, int)> GetAllActiveWarehouses(int skip, string filter);
        /// <summary>
        /// Filters active warehouses by branch ID.
        /// </summary>
        Task<(ObservableCollection<SADEPOEntity>, bool, string)> GetAllActiveWarehousesByBranchID(int branchID);
        Task<(SADEPOEntity, bool, string)> SearchByCodDepo(string codDepo);
    }
}
