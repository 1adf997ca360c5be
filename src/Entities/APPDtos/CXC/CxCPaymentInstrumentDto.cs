/*
 * One payment instrument, shared by CxCPayDto and CxCAdvancePayDto: a type code, card code,
 * description, reference, class, date, amount, referential amount and two exchange rates.
 */
namespace Entities.APPDtos.CXC
{
    public class CxCPaymentInstrumentDto
    {
        public short TipoIns { get; set; }
        public string? CodTarj { get; set; }
        public string? Descrip { get; set; }
        public string? Refere { get; set; }
        public string? Clase { get; set; }
        public DateTime FechaE { get; set; }
        public decimal Amount { get; set; }
        public decimal ReferentialAmount { get; set; }
        public decimal ExchangeRate { get; set; }
        public decimal OriginalExchangeRate { get; set; }
    }
}
