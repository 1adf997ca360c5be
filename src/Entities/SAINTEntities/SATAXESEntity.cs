namespace Entities.SAINTEntities
{
    public class SATAXESEntity
    {
        public short Activo { get; set; }
        public string? CodTaxs { get; set; }
        public string? Descrip { get; set; }
        public short EsReten { get; set; }
        public short EsTaxCompra { get; set; }
        public short EsTaxVenta { get; set; }
    }
}
