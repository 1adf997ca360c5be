/*
 * Contract for client receivables, keyed mostly by codClie. It registers price recalculations,
 * advance payments, document payments, credit notes and debit notes, and queries advances, account
 * state, pending documents and invoice detail.
 */
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;

namespace Repository.SAACXCRepository
{
    public interface ISAACXCRepository
    {
        Task<(ICollection<InvoicesToPayDto>, bool, string)> GetInvoicesToPayByCodClie(string codClie);
        Task<(int, bool, string)> RegisterPriceRecalculation(OperationPriceRecalculationDto priceRecalculationData);
        Task<(int, bool, string)> RegisterAdvancePay(CxCAdvancePayDto advancePayData, string codCta);
        /// <summary>
        /// Returns a main int followed by two nullable ints, then the success flag and message.
        /// </summary>
        Task<(int, int?, int?, bool, string)> RegisterDocumentsPay(CxCPayDto payData, string codCta);
        /// <summary>
        /// Returns one int and one nullable int before the success flag and message.
        /// </summary>
        Task<(int, int?, bool, string)> RegisterCreditNotes(CxCPayDto payData);
        Task<(int, bool, string)> RegisterDebitNotes(RegisterInvoiceDto invoice);
        /// <summary>
        /// Returns two decimal totals for the client's advances.
        /// </summary>
        Task<(decimal, decimal, bool, string)> GetAdvancesByCodClie(string codClie);
        /// <summary>
        /// Account state is limited to the dateFrom–dateTo range.
        /// </summary>
        Task<(ICollection<AccountStateDto>, bool, string)> GetAccountState(string codClie, DateTime dateFrom, DateTime dateTo);
        Task<(ICollection<PendingDocumentsDto>, bool, string)> GetDocumentsPendingToPay(string codClie);
        Task<(ICollection<PendingDocumentsDto>, bool, string)> GetAdvancesPendingToTake(string codClie, DateTime dateFrom, DateTime dateTo);
        Task<(ICollection<InvoicesPriceRecalculationDto>, bool, string)> GetPriceRecalculation(string codClie);
        /// <summary>
        /// Looks up a single document by its nrounico number.
        /// </summary>
        Task<(DocumentDetailedDto, bool, string)> GetInvoicesDetail(int nrounico);
        Task<(bool, string)> UpdateInvoice(DocumentDetailedDto document);
    }
}
