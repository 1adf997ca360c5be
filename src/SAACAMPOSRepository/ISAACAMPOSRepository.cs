/*
 * Contract to read one SAACAMPOS row by table code and group number.
 */
using Entities.SAINTEntities;

namespace Repository.SAACAMPOSRepository
{
    public interface ISAACAMPOSRepository
    {
        Task<(SAACAMPOSEntity, bool, string)> GetSAACAMPOByCodTblAndNumGrp(string codTbl, int numGrp);
    }
}
