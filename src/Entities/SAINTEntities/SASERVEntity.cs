/*
 * SASERV row: CodServ, three description texts, short Activo and EsVenta values, and a PrecioI3
 * price.
 */
namespace Entities.SAINTEntities
{
    public class SASERVEntity
    {
        public string CodServ { get; set; } = string.Empty;
        public string? Descrip { get; set; }
        public string? Descrip2 { get; set; }
        public string? Descrip3 { get; set; }
        public short Activo { get; set; }
        public short EsVenta { get; set; }
        public decimal PrecioI3 { get; set; }
    }
}
