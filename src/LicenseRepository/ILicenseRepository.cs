using Entities.APPDtos;

namespace Repository.LicenseRepository
{
    /// <summary>
    /// Stores licence tokens per application ID and reads server details.
    /// </summary>
    public interface ILicenseRepository
    {
        Task<(bool, string)> SaveLicense(int appID, string token);
        /// <summary>
        /// Returns the token for appID, a flag and a message.
        /// </summary>
        Task<(string, bool, string)> GetTokenByAppID(int appID);
        Task<(ServerInfoDto, bool, string)> GetServerInfo();
    }
}
