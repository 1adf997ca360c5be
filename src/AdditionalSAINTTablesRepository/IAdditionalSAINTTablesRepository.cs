/*
 * Contract for getting the SADEPO branch table name.
 */
namespace Repository.AdditionalSAINTTablesRepository
{
    public interface IAdditionalSAINTTablesRepository
    {
        Task<string> GetBranchTableName();
    }
}
