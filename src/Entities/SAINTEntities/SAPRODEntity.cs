/*
 * SAPROD row with a CodProd, descriptive texts, short Activo and EsEnser values, the prices
 * Precio1–3 and PrecioI3, and the decimals Compro and Pedido.
 */
namespace Entities.SAINTEntities
{
    public class SAPRODEntity
    {
        public string CodProd { get; set; } = string.Empty;
        public string? Descrip { get; set; }
        public string? Marca { get; set; }
        public string? Refere { get; set; }
        public short Activo { get; set; }
        public short EsEnser { get; set; }
        public decimal Precio1 { get; set; }
        public decimal Precio2 { get; set; }
        public decimal Precio3 { get; set; }
        public decimal PrecioI3 { get; set; }
        public decimal Compro { get; set; }
        public decimal Pedido { get; set; }
    }
}
