/*
 * Groups one operation's header data (beneficiary, station, user, seller and operator codes,
 * document number and detail, date, exchange rate, total and ten note lines) with the payment
 * instruments that make it up.
 */
namespace Entities.APPDtos.CXC
{
    public class CxCAdvancePayDto
    {
        public string? CodBene { get; set; }
        public string? CodEsta { get; set; }
        public string? CodUsua { get; set; }
        public string? CodVend { get; set; }
        public string? CodOper { get; set; }
        public string? NumeroD { get; set; }
        public string? DocumentDetail { get; set; }
        public DateTime OperationDate { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal TotalAmount { get; set; }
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
        /// <summary>
        /// Starts as an empty list, so callers can add instruments without a null check.
        /// </summary>
        public List<CxCPaymentInstrumentDto> PaymentInstruments { get; set; } = new List<CxCPaymentInstrumentDto>();
    }
}
