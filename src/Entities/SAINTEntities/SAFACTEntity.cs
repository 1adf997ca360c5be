/*
 * SAFACT header that its InvoiceItems and Serials reach through CodSucu, TipoFac and NumeroD; both
 * collections start empty rather than null. The receivable UpdateInvoice test rewrites the texts,
 * the three dates and the amounts of this row, and checks each of them.
 */
namespace Entities.SAINTEntities
{
    public class SAFACTEntity
    {
        public string CodSucu { get; set; } = string.Empty;
        public string TipoFac { get; set; } = string.Empty;
        public string NumeroD { get; set; } = string.Empty;
        public string? CodClie { get; set; }
        public string? Descrip { get; set; }
        public string? ID3 { get; set; }
        public string? CodVend { get; set; }
        public string? CodUbic { get; set; }
        public string? CodOper { get; set; }
        /// <summary>
        /// In the UpdateInvoice test, the DTO's Posteo lands in FechaE, Emision in FechaI and Vence
        /// in FechaV.
        /// </summary>
        public DateTime? FechaE { get; set; }
        public DateTime? FechaI { get; set; }
        public DateTime? FechaV { get; set; }
        public decimal Factor { get; set; }
        public decimal Monto { get; set; }
        /// <summary>
        /// The receivable UpdateInvoice test expects 28.6 here, which is MtoTotal 1144 divided by
        /// Factor 40.
        /// </summary>
        public decimal MontoMEx { get; set; }
        public decimal Descto1 { get; set; }
        public decimal Descto2 { get; set; }
        public decimal Fletes { get; set; }
        public decimal TExento { get; set; }
        public decimal TGravable { get; set; }
        public decimal MtoTax { get; set; }
        public decimal MtoTotal { get; set; }
        public string? Notas1 { get; set; }
        public string? Notas2 { get; set; }
        public string? Notas3 { get; set; }
        public string? Notas4 { get; set; }
        public string? Notas5 { get; set; }
        public string? Notas6 { get; set; }
        public string? Notas7 { get; set; }
        public string? Notas8 { get; set; }
        public string? Notas9 { get; set; }
        public string? Notas10 { get; set; }
        public ICollection<SAITEMFACEntity> InvoiceItems { get; set; } = new List<SAITEMFACEntity>();
        public ICollection<SASEPRFACEntity> Serials { get; set; } = new List<SASEPRFACEntity>();
    }
}
