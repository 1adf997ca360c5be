/*
 * Contract to look up one bank by codBanc.
 */
using Entities.SAINTEntities;

namespace Repository.SBBANCRepository
{
    public interface ISBBANCRepository
    {
        Task<(SBBANCEntity entity, bool success, string message)> GetByCodBanc(string codBanc);
    }
}
