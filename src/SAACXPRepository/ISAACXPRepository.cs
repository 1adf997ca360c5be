/*
 * Contract for supplier payables, keyed by codProv. It reuses the CXC DTO types and adds IVA and
 * ISLR withholding handling.
 */
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;

namespace Repository.SAACXPRepository
{
    public interface ISAACXPRepository
    {
        Task<(ICollection<InvoicesToPayDto>, bool, string)> GetInvoicesToPayByCodProv(string codProv);
        Task<(int, bool, string)> RegisterAdvancePay(CxCAdvancePayDto advancePayData, string codCta);
        Task<(int, int?, int?, bool, string)> RegisterDocumentsPay(CxCPayDto payData, string codCta);
        /// <summary>
        /// On this side a payment-style registration produces a debit note, the reverse of the CXC
        /// interface.
        /// </summary>
        Task<(int, int?, bool, string)> RegisterDebitNote(CxCPayDto payData);
        /// <summary>
        /// Credit notes here take an invoice, as debit notes do on the CXC side.
        /// </summary>
        Task<(int, bool, string)> RegisterCreditNote(RegisterInvoiceDto invoice);
        /// <summary>
        /// Withholdings are reversed by their numeroR.
        /// </summary>
        Task<(bool, string)> ReverseIVAWithholding(string numeroR);
        Task<(bool, string)> ReverseISLRWithholding(string numeroR);
        /// <summary>
        /// The only named tuple here; it returns balance and balanceDs.
        /// </summary>
        Task<(decimal balance, decimal balanceDs, bool success, string message)> GetAdvancesByCodProv(string codProv);
        Task<(ICollection<AccountStateDto>, bool, string)> GetAccountState(string codProv, DateTime dateFrom, DateTime dateTo);
        Task<(ICollection<PendingDocumentsDto>, bool, string)> GetDocumentsPendingToPay(string codProv);
        Task<(ICollection<PendingDocumentsDto>, bool, string)> GetAdvancesPendingToTake(string codProv, DateTime dateFrom, DateTime dateTo);
        Task<(ICollection<WithholdingDto>, bool, string)> GetIVAWithholdingsByCodProv(string codProv);
        Task<(ICollection<WithholdingDto>, bool, string)> GetISLRWithholdingsByCodProv(string codProv);
        Task<(DocumentDetailedDto, bool, string)> GetInvoicesDetail(int nrounico);
        Task<(bool, string)> UpdateInvoice(DocumentDetailedDto document);
        /// <summary>
        /// Synchronous check of whether an IVA withholding number is free to use.
        /// </summary>
        bool VerifyAvailabilityOfTheIVAWithholdingNumber(string number);
        /// <summary>
        /// Same check for ISLR withholding numbers.
        /// </summary>
        bool VerifyAvailabilityOfTheISLRWithholdingNumber(string number);
    }
}
