namespace Entities.APPDtos.CXC
{
    public class CxCPayDetailedDto
    {
        public decimal ActualExchangeRate { get; set; }
        public decimal AmountToPay { get; set; }
        public decimal DocumentAmount { get; set; }
        public decimal IVAWithholdingAmount { get; set; }
        public int NroUnico { get; set; }
        public string? NumeroD { get; set; }
        public decimal OriginalExchangeRate { get; set; }
    }
}
