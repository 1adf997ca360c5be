using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SATARJRepository
{
    /// <summary>
    /// Repository class to SATARJ repository, with these declared methods
    /// </summary>
    public class SATARJRepository : ISATARJRepository
    {
        /// <summary>
        /// Each call begins a child scope from this one, keeping the DbContext local to the call.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public SATARJRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Return entity searched by these parameters
        /// </summary>
        /// <param name="codTarj"></param>
        /// <returns></returns>
        public async Task<(SATARJEntity entity, bool success, string message)> SearchPaymentInstrumentByCodTarj(string codTarj)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // No matching code returns success with a null entity.
                SATARJEntity satarjEntity = await dbContext.SATARJ.FirstOrDefaultAsync(e => e.CodTarj == codTarj);

                return (satarjEntity, true, string.Empty);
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
        public async Task<(ICollection<SATARJEntity> satarjCollection, bool success, string message)> SearchPaymentInstrumentsByFilter(string filter, int skip, int? type)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // A null type skips the instrument type test; TipoIns is cast to int to compare
                // with it. Eleven rows per page, ordered by code so the pages are stable.
                List<SATARJEntity> satarjCollection = await dbContext.SATARJ.Where(e => (string.IsNullOrEmpty(filter) || ((e.Descrip.ToLower().Contains(filter.ToLower())) || (e.CodTarj.ToLower().Contains(filter.ToLower())))) && (!type.HasValue || (int)e.TipoIns == type)).OrderBy(e => e.CodTarj).Skip(skip).Take(11).ToListAsync();

                return (satarjCollection, true, string.Empty);
            }
            catch (Exception ex)
            {
                // The inner exception message is used when present, as the provider error is
                // usually wrapped.
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
    }
}
