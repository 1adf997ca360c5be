namespace Entities.SAINTEntities
{
    public class SAPRODEntity
    {
        public short Activo { get; set; }
        public string? CodProd { get; set; }
        public string? Descrip { get; set; }
        public short EsEnser { get; set; }
        public string? Marca { get; set; }
        public string? Refere { get; set; }
        public string? Compro { get; set; }
        public string? Pedido { get; set; }
        public decimal Precio1 { get; set; }
        public decimal Precio2 { get; set; }
        public decimal Precio3 { get; set; }
    }
}
