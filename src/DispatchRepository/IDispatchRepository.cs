/*
 * Contract for dispatch documents at a location (codUbic). It reverses or updates a dispatch,
 * pages through documents by filter, status flags and date range, and reads one document or its
 * history.
 */
using Entities.APPEntities;

namespace Repository.DispatchRepository
{
    public interface IDispatchRepository
    {
        /// <summary>
        /// Needs the user and the codEsta value alongside the dispatch id and location.
        /// </summary>
        Task<(bool, string)> ReverseDispatchDocument(int dispatchID, string codUbic, string codUsua, string codEsta);
        Task<(bool, string)> UpdateDispatchDocument(DispatchEntity dispatch, string codUsua, string codEsta);
        (ICollection<DispatchEntity>, int) GetAllDocumentsByFilterAndCodUbic(int skip, string filter, string codUbic, bool pendings, bool complete, bool cancelled, DateTime fromDate, DateTime toDate);
        /// <summary>
        /// Synchronous, and returns the entity directly with no success flag.
        /// </summary>
        DispatchEntity GetDocumentsByInvoiceNumberAndCodUbic(string numeroD, string codUbic);
        Task<ICollection<DispatchHistoryEntity>> GetDispatchHistory(string numeroD, string codUbic);
    }
}
