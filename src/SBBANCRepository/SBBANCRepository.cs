using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SBBANCRepository
{
    /// <summary>
    /// Repository class to SBBANC repository, with these declared methods
    /// </summary>
    public class SBBANCRepository : ISBBANCRepository
    {
        /// <summary>
        /// Each call opens a child scope from this one, so no DbContext outlives a single lookup.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public SBBANCRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Return an entity geted by codBanc, and a boolean if it was successful and a message if it failed
        /// </summary>
        /// <param name="codBanc"></param>
        /// <returns></returns>
        public async Task<(SBBANCEntity entity, bool success, string message)> GetByCodBanc(string codBanc)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // Returns success with a null entity when no bank has this code; only a thrown
                // exception gives success false.
                SBBANCEntity sbbancEntity = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBanc);

                return (sbbancEntity, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
    }
}
