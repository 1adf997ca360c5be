/*
 * Contract for product serials per warehouse: list, transfer, remove and add.
 */
using Entities.SAINTEntities;

namespace Repository.SASERIRepository
{
    public interface ISASERIRepository
    {
        Task<IEnumerable<SASERIEntity>> GetAllSeialsByCodProdAndCodUbic(string codprod, string codubic);
        /// <summary>
        /// Moves one serial number from warehouseFrom to warehouseTo.
        /// </summary>
        Task TransferSerials(string codprod, string nroserial, string warehouseFrom, string warehouseTo);
        Task RemoveSerial(string codprod, string nroSerial, string warehouse);
        Task AddSerial(string codprod, string nroSerial, string warehouse);
    }
}
