/*
 * Host document row, left out of migrations. Its key is (CodProv, NumeroD, TipoCom), the reverse
 * of the declaration order below, so Find takes the CodProv value first. Unlike SAACXPEntity, all
 * three of its dates are nullable.
 */
namespace Entities.SAINTEntities
{
    public class SACOMPEntity
    {
        /// <summary>
        /// The three key strings use null! so the compiler accepts them; they are null on a new
        /// instance and must be set before EF can track it.
        /// </summary>
        public string TipoCom { get; set; } = null!;
        public string NumeroD { get; set; } = null!;
        public string CodProv { get; set; } = null!;
        public string? NroCtrol { get; set; }
        public string? NumeroR { get; set; }
        public string? ID3 { get; set; }
        public string? Descrip { get; set; }
        public string? CodOper { get; set; }
        public DateTime? FechaE { get; set; }
        public DateTime? FechaI { get; set; }
        public DateTime? FechaV { get; set; }
        public decimal Factor { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoMEx { get; set; }
        public decimal Descto1 { get; set; }
        public decimal Descto2 { get; set; }
        public decimal Fletes { get; set; }
        public decimal TExento { get; set; }
        public decimal TGravable { get; set; }
        public decimal MtoTax { get; set; }
        public decimal MtoTotal { get; set; }
        /// <summary>
        /// Every decimal here takes precision 28 and scale 4 from the context's convention.
        /// </summary>
        public decimal RetenIVA { get; set; }
        public decimal CancelI { get; set; }
        public decimal Contado { get; set; }
        public decimal Credito { get; set; }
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
    }
}
