/*
 * SALOTE row for one NroLote of a CodProd at a CodUbic, with optional CodSucu and PuestoI. It
 * holds the quantities Cantidad and CantidadU, a Costo, the dates FechaE and FechaV, and thirteen
 * decimal prices.
 */
namespace Entities.SAINTEntities
{
    public class SALOTEEntity
    {
        public string? CodSucu { get; set; }
        public string CodProd { get; set; } = string.Empty;
        public string CodUbic { get; set; } = string.Empty;
        public string NroLote { get; set; } = string.Empty;
        public string? PuestoI { get; set; }
        public decimal Cantidad { get; set; }
        public decimal CantidadU { get; set; }
        public decimal Costo { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaV { get; set; }
        /// <summary>
        /// The prices form four families: Precio, PrecioI, PrecioU and PrecioUI. Each family is
        /// numbered 1 to 3, and PrecioU also has an unnumbered member.
        /// </summary>
        public decimal Precio1 { get; set; }
        public decimal Precio2 { get; set; }
        public decimal Precio3 { get; set; }
        public decimal PrecioI1 { get; set; }
        public decimal PrecioI2 { get; set; }
        public decimal PrecioI3 { get; set; }
        public decimal PrecioU { get; set; }
        public decimal PrecioU1 { get; set; }
        public decimal PrecioU2 { get; set; }
        public decimal PrecioU3 { get; set; }
        public decimal PrecioUI1 { get; set; }
        public decimal PrecioUI2 { get; set; }
        public decimal PrecioUI3 { get; set; }
    }
}
