/*
 * ServerName and InstanceName start as empty strings; MachineName starts null.
 */
namespace Entities.APPDtos
{
    public class ServerInfoDto
    {
        public string? MachineName { get; set; }
        public string ServerName { get; set; } = string.Empty;
        public string InstanceName { get; set; } = string.Empty;
    }
}
