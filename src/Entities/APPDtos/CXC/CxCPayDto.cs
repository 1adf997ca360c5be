/*
 * Carries a whole payment request as a tree: header fields and notes, one CxCPayDetailedDto per
 * document in PaymentDetailed, each with its own Withholdings list, and the instruments in
 * PaymentInstruments. Both lists start empty, not null.
 */
namespace Entities.APPDtos.CXC
{
    public class CxCPayDto
    {
        public string? CodBene { get; set; }
        public string? CodEsta { get; set; }
        public string? CodUsua { get; set; }
        public string? CodVend { get; set; }
        public string? CodOper { get; set; }
        public string? NumeroD { get; set; }
        public string? NroCtrol { get; set; }
        public string? Document { get; set; }
        public DateTime FechaE { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal AmountToPay { get; set; }
        public decimal TotalAmountToPay { get; set; }
        public decimal TaxBase { get; set; }
        public decimal ExemptAmount { get; set; }
        /// <summary>
        /// ApplyExchangeDifference and GenerateAdvancesForExcessPayments are plain bools, so they
        /// read false whenever a caller leaves them out.
        /// </summary>
        public bool ApplyExchangeDifference { get; set; }
        public decimal ExchangeDifference { get; set; }
        public bool GenerateAdvancesForExcessPayments { get; set; }
        /// <summary>
        /// The header carries IVAWithholdingAmount and WithholdingAmount, and each
        /// CxCPayDetailedDto carries fields of the same names; they are separate values.
        /// </summary>
        public decimal IVAWithholdingAmount { get; set; }
        public string? IVAWithholdingNumber { get; set; }
        /// <summary>
        /// Non-nullable dates: an unset IVAWithholdingDate or ISLRWithholdingDate reads
        /// DateTime.MinValue, not null.
        /// </summary>
        public DateTime IVAWithholdingDate { get; set; }
        public decimal WithholdingAmount { get; set; }
        public string? ISLRWithholdingNumber { get; set; }
        public DateTime ISLRWithholdingDate { get; set; }
        public string? Note1 { get; set; }
        public string? Note2 { get; set; }
        public string? Note3 { get; set; }
        public string? Note4 { get; set; }
        public string? Note5 { get; set; }
        public string? Note6 { get; set; }
        public string? Note7 { get; set; }
        public string? Note8 { get; set; }
        public string? Note9 { get; set; }
        public string? Note10 { get; set; }
        public List<CxCPayDetailedDto> PaymentDetailed { get; set; } = new List<CxCPayDetailedDto>();
        public List<CxCPaymentInstrumentDto> PaymentInstruments { get; set; } = new List<CxCPaymentInstrumentDto>();
    }
}
