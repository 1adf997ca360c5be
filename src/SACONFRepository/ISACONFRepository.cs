/*
 * Contract for reading system configuration values and the whole SACONF row.
 */
using Entities.SAINTEntities;

namespace Repository.SACONFRepository
{
    public interface ISACONFRepository
    {
        Task<bool> GetOperationTypeAreRequieredValue();
        Task<decimal> GetCurrentExchangedRate();
        Task<Int16> GetExchangeType();
        Task<string> GetSystemCurrentMonth();
        Task<SACONFEntity> GetSACONF();
    }
}
