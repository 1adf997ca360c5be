/*
 * SBDTRN row placed by CodBanc, NOpe and NLinea, like SBDIFE. It names a CodCta, has three short
 * values (EsTransf, EsCuenta, EncOpe), user and status codes, a date and description, and the
 * amounts Monto, MtoDb and MtoCr.
 */
namespace Entities.SAINTEntities
{
    public class SBDTRNEntity
    {
        public string CodBanc { get; set; } = string.Empty;
        public int NOpe { get; set; }
        public int NLinea { get; set; }
        public string? CodCta { get; set; }
        public short EsTransf { get; set; }
        public short EsCuenta { get; set; }
        public short EncOpe { get; set; }
        public int CDCD { get; set; }
        public string? CodUsua { get; set; }
        public string? CodEsta { get; set; }
        public DateTime Fecha { get; set; }
        public string? Descripcion { get; set; }
        public decimal Monto { get; set; }
        public decimal MtoDb { get; set; }
        public decimal MtoCr { get; set; }
    }
}
