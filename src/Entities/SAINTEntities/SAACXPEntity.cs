/*
 * Host counterpart of SAACXCEntity: CodProv replaces CodClie and TipoCXP replaces TipoCXC. It adds
 * ID3, Descrip, CancelI and EsLibroI, and has no CodVend or NumeroT. NroUnico alone keys it,
 * migrations leave its table out, decimals take precision 28 and scale 4, and FechaV is the only
 * nullable date.
 */
namespace Entities.SAINTEntities
{
    public class SAACXPEntity
    {
        /// <summary>
        /// A single int key that EF treats as generated by the database on insert, so an added row
        /// needs no NroUnico.
        /// </summary>
        public int NroUnico { get; set; }
        public string? CodSucu { get; set; }
        public string? CodProv { get; set; }
        public string? TipoCXP { get; set; }
        public string? NumeroD { get; set; }
        public string? NroCtrol { get; set; }
        /// <summary>
        /// A plain int column with no relation declared on it.
        /// </summary>
        public int NroRegi { get; set; }
        public string? Document { get; set; }
        public string? ID3 { get; set; }
        public string? Descrip { get; set; }
        public string? CodEsta { get; set; }
        public string? CodUsua { get; set; }
        public string? CodOper { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaI { get; set; }
        public DateTime FechaR { get; set; }
        public DateTime FechaT { get; set; }
        public DateTime? FechaV { get; set; }
        public decimal Factor { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoMEx { get; set; }
        public decimal MontoNeto { get; set; }
        public decimal BaseImpo { get; set; }
        public decimal TExento { get; set; }
        public decimal MtoTax { get; set; }
        public decimal RetenIVA { get; set; }
        public decimal Saldo { get; set; }
        public decimal SaldoMEx { get; set; }
        public decimal SaldoOrg { get; set; }
        public decimal SaldoAct { get; set; }
        public decimal CancelA { get; set; }
        public decimal CancelC { get; set; }
        public decimal CancelE { get; set; }
        public decimal CancelI { get; set; }
        public decimal CancelT { get; set; }
        public short EsUnPago { get; set; }
        public short EsReten { get; set; }
        /// <summary>
        /// EsLibroI, like EsUnPago, EsReten and FromTran, is a short column, not a bool.
        /// </summary>
        public short EsLibroI { get; set; }
        public short FromTran { get; set; }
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
