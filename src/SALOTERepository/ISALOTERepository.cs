/*
 * Contract for product batches per location: list, find by batch number, transfer and discharge.
 */
using Entities.SAINTEntities;

namespace Repository.SALOTERepository
{
    public interface ISALOTERepository
    {
        Task<IEnumerable<SALOTEEntity>> GetBatchListByCodProdAndCodUbic(string codProd, string codUbic);
        Task<SALOTEEntity> FindBatchByNroLoteAndCodUbic(string codProd, string codUbic, string nroLote);
        /// <summary>
        /// Moves quantity of one batch from codUbicF to codUbicT.
        /// </summary>
        Task TransferBranchsExistence(string codProd, decimal quantity, string codUbicF, string codUbicT, string nroLote);
        Task DischargeBranchsExistence(string codProd, decimal quantity, string codUbic, string nroLote);
    }
}
