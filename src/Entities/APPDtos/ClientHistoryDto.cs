namespace Entities.APPDtos
{
    public class ClientHistoryDto
    {
    }
}
