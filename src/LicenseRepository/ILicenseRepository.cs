/*
 * Contract to store a license token for an application id, read it back, and fetch server
 * information.
 */
using Entities.APPDtos;

namespace Repository.LicenseRepository
{
    public interface ILicenseRepository
    {
        Task<(bool Success, string Message)> SaveLicense(int appID, string token);
        Task<(string Token, bool Success, string Message)> GetTokenByAppID(int appID);
        Task<(ServerInfoDto, bool Success, string Message)> GetServerInfo();
    }
}
