/*
 * Searches bank and cash accounts in SBCTAS, limited to rows whose CtaMov equals 1. Each method
 * resolves its own ApplicationDbContext in a child lifetime scope and returns a tuple with a
 * success flag. On failure the message comes from the inner exception when present, otherwise from
 * the exception itself.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SBCTASRepository
{
    /// <summary>
    /// Repository class to SBCTAS repository, with these declared methods
    /// </summary>
    public class SBCTASRepository : ISBCTASRepository
    {
        private readonly ILifetimeScope _scope;

        public SBCTASRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Return entity searched by these parameters
        /// </summary>
        /// <param name="codCta"></param>
        /// <param name="isBank"></param>
        /// <returns></returns>
        public async Task<(SBCTASEntity entity, bool success, string message)> SearchBankAccountByCodCta(string codCta, short? isBank)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // A null isBank accepts any account; otherwise EsBanco must equal it. When nothing
                // matches, the entity is null with success true.
                SBCTASEntity sbctasEntity = await dbContext.SBCTAS.FirstOrDefaultAsync(e => e.CodCta == codCta && e.CtaMov == 1 && (isBank == null || e.EsBanco == isBank));

                return (sbctasEntity, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Return a collection of entity gets by these params
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="skip"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public async Task<(ICollection<SBCTASEntity> sbctasCollection, bool success, string message)> SearchBankAccountsByFilter(string filter, int skip, int? type)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // The filter is case-insensitive on description or code, and a null type skips the
                // EsBanco test. Pages hold eleven rows with no explicit ordering, so skip 11 gives
                // the second page in whatever order the database returns rows.
                List<SBCTASEntity> sbctasCollection = await dbContext.SBCTAS.Where(e => (string.IsNullOrEmpty(filter) || ((e.Descripcion.ToLower().Contains(filter.ToLower())) || (e.CodCta.ToLower().Contains(filter.ToLower())))) && (!type.HasValue || e.EsBanco == type) && e.CtaMov == 1).Skip(skip).Take(11).ToListAsync();

                return (sbctasCollection, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
    }
}
