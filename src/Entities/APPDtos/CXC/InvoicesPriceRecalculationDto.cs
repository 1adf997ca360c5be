namespace Entities.APPDtos.CXC
{
    public class InvoicesPriceRecalculationDto
    {
    }
}
