/*
 * Contract to read the ORDERBYFIELD value of an instance code.
 */
using Entities.SAINTEntities;

namespace Repository.SAINSTARepository
{
    public interface ISAINSTARepository
    {
        Task<string> GetORDERBYFIELDByCodInst(int codInst);
    }
}
