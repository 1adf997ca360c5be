/*
 * Contract for invoice files by document type and number: delete, insert, paged search and single
 * lookup.
 */
using Entities.SAINTEntities;

namespace Repository.SAFACTRepository
{
    public interface ISAFACTRepository
    {
        Task<(bool success, string message)> DeleteInvoiceFile(string numeroD, string tipoFac);
        Task<(bool success, string message)> InsertNewInvoiceFile(SAFACTEntity safact);
        (ICollection<SAFACTEntity> facturas, int cantidad) GetAllDocumentsByDocumentTypeAndFilter(string tipoFac, int branchID, int skip, string filter);
        SAFACTEntity GetDocumentsByDocumentTypeAndInvoiceNumber(string tipoFac, string numeroD);
    }
}
