/*
 * One instrument of DocumentDetailedDto: code, description, reference, amount, its Ref counterpart
 * and a Factor.
 */
namespace Entities.APPDtos.CXC.DocumentDetailed
{
    public class DocumentDetailedPaymentInstrumentDto
    {
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public string? Referencia { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoRef { get; set; }
        public decimal Factor { get; set; }
    }
}
