/*
 * SATAXES row for one CodTaxs with a description and four short values: EsTaxVenta, EsTaxCompra,
 * EsReten and Activo.
 */
namespace Entities.SAINTEntities
{
    public class SATAXESEntity
    {
        public string CodTaxs { get; set; } = null!;
        public string? Descrip { get; set; }
        public short EsTaxVenta { get; set; }
        public short EsTaxCompra { get; set; }
        public short EsReten { get; set; }
        public short Activo { get; set; }
    }
}
