/*
 * SBTRAN row under a CodBanc and NOpe, the two fields SBDTRN and SBDIFE repeat with an NLinea
 * added. It holds the ints NroComp, NroPpal and CDCD, a short OpeRel and Estado, several codes,
 * three dates, free texts for description, document and three comments, and five decimal amounts.
 */
namespace Entities.SAINTEntities
{
    public class SBTRANEntity
    {
        public string CodBanc { get; set; } = string.Empty;
        public int NOpe { get; set; }
        public int NroComp { get; set; }
        public int NroPpal { get; set; }
        public short OpeRel { get; set; }
        public string? CodSucu { get; set; }
        public string? CodBene { get; set; }
        public string? CodEsta { get; set; }
        public string? CodUsua { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime FechaLib { get; set; }
        public DateTime FecConc { get; set; }
        public string? AOD { get; set; }
        public int CDCD { get; set; }
        public string? OBCP { get; set; }
        public string? CRefer { get; set; }
        public string? Origen { get; set; }
        public short Estado { get; set; }
        public string? Descripcion { get; set; }
        public string? Documento { get; set; }
        public string? Comentario1 { get; set; }
        public string? Comentario2 { get; set; }
        public string? Comentario3 { get; set; }
        /// <summary>
        /// Monto sits beside Monto1 and Monto2 here, and MtoDb and MtoCr also appear, with the same
        /// names, on SBDTRN.
        /// </summary>
        public decimal Monto { get; set; }
        public decimal Monto1 { get; set; }
        public decimal Monto2 { get; set; }
        public decimal MtoDb { get; set; }
        public decimal MtoCr { get; set; }
    }
}
