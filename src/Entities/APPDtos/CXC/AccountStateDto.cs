namespace Entities.APPDtos.CXC
{
    public class AccountStateDto
    {
        public string? Documento { get; set; }
        public DateTime Emision { get; set; }
        public decimal Factor { get; set; }
        public string? Numero { get; set; }
        public decimal SaldoAct { get; set; }
        public decimal SaldoActDs { get; set; }
        public DateTime Vencimiento { get; set; }
    }
}
