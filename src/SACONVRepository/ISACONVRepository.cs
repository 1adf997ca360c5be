/*
 * Contract to look up one covenant by codConv.
 */
using Entities.SAINTEntities;

namespace Repository.SACONVRepository
{
    public interface ISACONVRepository
    {
        Task<(SACONVEntity result, bool success, string exMsg)> SearchCovenantByCodConv(string codConv);
    }
}
