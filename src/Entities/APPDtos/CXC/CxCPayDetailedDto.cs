/*
 * One entry of CxCPayDto.PaymentDetailed: the document's NroUnico, number and type, its amounts
 * and two rates, the two withholding totals and a list of CxCWithholdingDto rows.
 */
namespace Entities.APPDtos.CXC
{
    public class CxCPayDetailedDto
    {
        public int NroUnico { get; set; }
        public string? NumeroD { get; set; }
        public string? TipoDoc { get; set; }
        public decimal DocumentAmount { get; set; }
        public decimal AmountToPay { get; set; }
        public decimal ReferentialAmountToPay { get; set; }
        public decimal OriginalExchangeRate { get; set; }
        public decimal ActualExchangeRate { get; set; }
        public decimal IVAWithholdingAmount { get; set; }
        public decimal WithholdingAmount { get; set; }
        /// <summary>
        /// Empty, not null, when no withholding is added.
        /// </summary>
        public List<CxCWithholdingDto> Withholdings { get; set; } = new List<CxCWithholdingDto>();
    }
}
