/*
 * Contract to save the CXC configuration and read the current one back, each with a success flag
 * and message.
 */
using Entities.APPEntities;

namespace Repository.CXCConfiguratorRepository
{
    public interface ICXCConfiguratorRepository
    {
        Task<(bool, string)> SaveConfiguration(CXCConfiguratorEntity newConfiguration);
        Task<(CXCConfiguratorEntity, bool, string)> GetCurrentConfiguration();
    }
}
