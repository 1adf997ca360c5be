namespace Entities.APPDtos.CXC
{
    public class WithholdingDto
    {
    }
}
