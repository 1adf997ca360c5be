/*
 * SBDIFE row placed by CodBanc, NOpe and NLinea, the same three fields SBDTRN carries; SBTRAN has
 * the first two. Beyond them it holds a user code, the int CDCD, a short TipoOpe, several document
 * and payment texts, two descriptions, four DateTime values, and the decimals Monto and MontoE.
 */
namespace Entities.SAINTEntities
{
    public class SBDIFEEntity
    {
        public string CodBanc { get; set; } = string.Empty;
        public int NOpe { get; set; }
        public int NLinea { get; set; }
        public string? CodUsua { get; set; }
        public int CDCD { get; set; }
        public short TipoOpe { get; set; }
        public string? Documento { get; set; }
        public string? DctoPgo { get; set; }
        public string? TipoPgo { get; set; }
        public string? DescPgo { get; set; }
        public string? Descrip { get; set; }
        public string? Descripcion { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaLib { get; set; }
        public DateTime FechaC { get; set; }
        public DateTime FechaT { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoE { get; set; }
    }
}
