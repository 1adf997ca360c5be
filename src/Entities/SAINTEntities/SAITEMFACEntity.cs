namespace Entities.SAINTEntities
{
    /// <summary>
    /// An invoice line (SAFACT.InvoiceItems). CodSucu, TipoFac and NumeroD are copied from the
    /// header; NroLinea and NroLineaC tell the lines of one invoice apart. The other columns are
    /// the ones the raw SQL in SAACXCRepository reads.
    /// </summary>
    public class SAITEMFACEntity
    {
        public string CodSucu { get; set; } = string.Empty;
        public string TipoFac { get; set; } = string.Empty;
        public string NumeroD { get; set; } = string.Empty;
        public int NroLinea { get; set; }
        public int NroLineaC { get; set; }
        public string? CodItem { get; set; }
        public string? Descrip1 { get; set; }
        public short EsServ { get; set; }
        public short EsExento { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Costo { get; set; }
        public decimal Precio { get; set; }
        public decimal TotalItem { get; set; }
    }
}
