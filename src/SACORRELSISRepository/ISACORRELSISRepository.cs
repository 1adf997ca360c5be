/*
 * Contract for reading current or next correlative values by field name.
 */
using Repository.DBContextFolder;

namespace Repository.SACORRELSISRepository
{
    public interface ISACORRELSISRepository
    {
        /// <summary>
        /// Overload that reads through a DbContext the caller already holds.
        /// </summary>
        Task<string> GetCurrentCorrel(ApplicationDbContext dbContext, string fieldName);
        Task<string> GetCurrentCorrel(string fieldName);
        Task<string> GetNextCorrel(string fieldName);
    }
}
