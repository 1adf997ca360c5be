namespace Entities.APPDtos.CXC
{
    public class InvoicesToPayDto
    {
    }
}
