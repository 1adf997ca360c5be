namespace Entities.SAINTEntities
{
    /// <summary>
    /// A serial sold on an invoice (SAFACT.Serials). CodSucu, TipoFac and NumeroD are copied from
    /// the header; NroLinea (the invoice line) and NroSerial tell the serials of one invoice apart.
    /// </summary>
    public class SASEPRFACEntity
    {
        public string CodSucu { get; set; } = string.Empty;
        public string TipoFac { get; set; } = string.Empty;
        public string NumeroD { get; set; } = string.Empty;
        public int NroLinea { get; set; }
        public string NroSerial { get; set; } = string.Empty;
    }
}
