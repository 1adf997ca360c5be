/*
 * Contract to fetch one SSPARM row by its three keys.
 */
using Entities.SAINTEntities;

namespace Repository.SSPARMRepository
{
    public interface ISSPARMRepository
    {
        Task<SSPARMEntity> GetParmByParameters(string codParm, int modulo, int parametro);
    }
}
