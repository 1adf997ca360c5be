/*
 * A document row whose fields mostly share names and types with SAACXCEntity columns; Vence is
 * nullable like FechaV there, while Emision is not.
 */
namespace Entities.APPDtos.CXC
{
    public class InvoicesToPayDto
    {
        public int NroUnico { get; set; }
        public string? NumeroD { get; set; }
        public DateTime Emision { get; set; }
        public DateTime? Vence { get; set; }
        public string? TipoDoc { get; set; }
        public decimal Saldo { get; set; }
        public decimal TExento { get; set; }
        public decimal BaseImpo { get; set; }
        public decimal BaseImpoServicios { get; set; }
        public decimal MtoTax { get; set; }
        public decimal RetenIVA { get; set; }
        public decimal Factor { get; set; }
    }
}
