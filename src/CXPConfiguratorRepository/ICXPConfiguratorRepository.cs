/*
 * Contract to save the CXP configuration and read the current one back, each with a success flag
 * and message.
 */
using Entities.APPEntities;

namespace Repository.CXPConfiguratorRepository
{
    public interface ICXPConfiguratorRepository
    {
        Task<(bool, string)> SaveConfiguration(CXPConfiguratorEntity newConfiguration);
        Task<(CXPConfiguratorEntity, bool, string)> GetCurrentConfiguration();
    }
}
