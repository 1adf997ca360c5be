/*
 * Contract to fetch one SSPARD row by its four keys.
 */
using Entities.SAINTEntities;

namespace Repository.SSPARDRepository
{
    public interface ISSPARDRepository
    {
        Task<SSPARDEntity> GetPardByParameters(string codParm, int modulo, int parametro, int noData);
    }
}
