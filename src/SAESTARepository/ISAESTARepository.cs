/*
 * Contract to read the current codEsta value.
 */
using Entities.SAINTEntities;

namespace Repository.SAESTARepository
{
    public interface ISAESTARepository
    {
        string GetCurrentCodEsta();
    }
}
