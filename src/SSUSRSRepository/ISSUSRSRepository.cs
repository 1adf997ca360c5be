/*
 * Contract for users: login check, lookup by codUsua and field permissions per level and table.
 */
using Entities.SAINTEntities;
using System.Net;

namespace Repository.SSUSRSRepository
{
    public interface ISSUSRSRepository
    {
        /// <summary>
        /// The result is an int status plus a message, not a bool.
        /// </summary>
        Task<(int success, string message)> VerificateLogin(NetworkCredential credential);
        Task<SSUSRSEntity> GetUserByCodProd(string codUsua);
        /// <summary>
        /// Each field permission comes back as an unnamed triple of ints.
        /// </summary>
        Task<ICollection<(int, int, int)>> GetUserFieldsPermisologyAsync(string codNivl, string tableName);
    }
}
