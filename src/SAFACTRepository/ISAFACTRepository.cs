using Entities.SAINTEntities;

namespace Repository.SAFACTRepository
{
    /// <summary>
    /// Invoice files, keyed by document type (tipoFac) and number.
    /// </summary>
    public interface ISAFACTRepository
    {
        Task<(bool, string)> DeleteInvoiceFile(string numeroD, string tipoFac);
        Task<(bool, string)> InsertNewInvoiceFile(SAFACTEntity safact);
        (ICollection<SAFACTEntity>, int) GetAllDocumentsByDocumentTypeAndFilter(string tipoFac, int branchID, int skip, string filter);
        /// <summary>
        /// Looks up one document by type and invoice number.
        /// </summary>
        SAFACTEntity GetDocumentsByDocumentTypeAndInvoiceNumber(string tipoFac, string numeroD);
    }
}
