/*
 * In the tests, NroPpal equals the NroUnico of the SAACXP withholding that owns the row, and
 * NroRegi equals the NroUnico of the document it was applied to. Reversing that withholding
 * deletes every row with that NroPpal, even two rows that share a NroRegi.
 */
namespace Entities.SAINTEntities
{
    public class SAPAGCXPEntity
    {
        public int NroPpal { get; set; }
        public int NroRegi { get; set; }
        public string? CodProv { get; set; }
        public string? TipoCxP { get; set; }
        public string? NumeroD { get; set; }
        public string? Descrip { get; set; }
        public string? CodOper { get; set; }
        public string? CodRete { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaO { get; set; }
        public decimal MontoDocA { get; set; }
        public decimal Monto { get; set; }
        public short EsReten { get; set; }
        public decimal BaseReten { get; set; }
        public decimal BaseImpo { get; set; }
        public decimal TExento { get; set; }
        public decimal MtoTax { get; set; }
        public decimal RetenIVA { get; set; }
    }
}
