namespace Entities.APPDtos.CXC
{
    public class AccountStateDto
    {
        public int NroUnico { get; set; }
        public int NroRegi { get; set; }
        public string? TipoDoc { get; set; }
        // dd/mm/yy text (CONVERT style 3), as the queries return it.
        public string? Emision { get; set; }
        public string? Numero { get; set; }
        public string? Documento { get; set; }
        public string? Vencimiento { get; set; }
        public decimal Debitos { get; set; }
        public decimal DebitosDs { get; set; }
        public decimal Creditos { get; set; }
        // Nullable: withholding rows divide by a scalar subquery that can find no document.
        public decimal? CreditosDs { get; set; }
        public decimal SaldoAct { get; set; }
        public decimal? SaldoActDs { get; set; }
        // Nullable: withholding rows take the Factor of the NroRegi row, which may not exist.
        public decimal? Factor { get; set; }
        public string? Observacion { get; set; }
    }
}
