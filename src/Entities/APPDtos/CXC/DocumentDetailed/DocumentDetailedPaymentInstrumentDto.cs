namespace Entities.APPDtos.CXC.DocumentDetailed
{
    public class DocumentDetailedPaymentInstrumentDto
    {
    }
}
