namespace Entities.SAINTEntities
{
    public class SALOTEEntity
    {
        public decimal Cantidad { get; set; }
        public decimal CantidadU { get; set; }
        public string? CodProd { get; set; }
        public int CodSucu { get; set; }
        public string? CodUbic { get; set; }
        public decimal Costo { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaV { get; set; }
        public string? NroLote { get; set; }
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
        public short PuestoI { get; set; }
    }
}
