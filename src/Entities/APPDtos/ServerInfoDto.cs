namespace Entities.APPDtos
{
    public class ServerInfoDto
    {
    }
}
