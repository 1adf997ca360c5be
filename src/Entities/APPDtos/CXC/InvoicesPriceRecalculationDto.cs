namespace Entities.APPDtos.CXC
{
    public class InvoicesPriceRecalculationDto
    {
        public string? Numero { get; set; }
        public DateTime Emision { get; set; }
        public decimal Factor { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoOrigen { get; set; }
        // Nullable: NULL when no line of the invoice matches a product or service.
        public decimal? MontoActual { get; set; }
        public decimal? Diferencia { get; set; }
    }
}
