/*
 * Same shape as SAIPACXC, except that it adds an optional CodOper and has no Impuesto. It is
 * joined by NroPpal and holds the Monto/MontoMEx/Factor trio plus RetencT.
 */
namespace Entities.SAINTEntities
{
    public class SAIPACXPEntity
    {
        public int NroPpal { get; set; }
        public string? CodTarj { get; set; }
        public string? Descrip { get; set; }
        public string? Refere { get; set; }
        public string? CodOper { get; set; }
        public short TipoPag { get; set; }
        public short TipoTra { get; set; }
        public DateTime FechaE { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoMEx { get; set; }
        public decimal Factor { get; set; }
        public decimal RetencT { get; set; }
    }
}
