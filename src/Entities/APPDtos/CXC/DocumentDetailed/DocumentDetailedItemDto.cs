/*
 * One item line of DocumentDetailedDto: code, description and quantity, with cost, price and total
 * each given twice, as an amount and as a Ref amount.
 */
namespace Entities.APPDtos.CXC.DocumentDetailed
{
    public class DocumentDetailedItemDto
    {
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public decimal Costo { get; set; }
        public decimal CostoRef { get; set; }
        public decimal Precio { get; set; }
        public decimal PrecioRef { get; set; }
        public decimal Cantidad { get; set; }
        public decimal Total { get; set; }
        public decimal TotalRef { get; set; }
    }
}
