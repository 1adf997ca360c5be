/*
 * Reads settings from the SACONF table, each method in its own Autofac child scope with a newly
 * resolved ApplicationDbContext. Every read takes whatever first row FirstOrDefaultAsync returns,
 * with no ordering, so the table is treated as one settings row. An empty table yields the type's
 * default instead of an error.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SACONFRepository
{
    public class SACONFRepository : ISACONFRepository
    {
        private readonly ILifetimeScope _scope;

        public SACONFRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Returns Factor; with no SACONF row the result is 0m.
        /// </summary>
        public async Task<decimal> GetCurrentExchangedRate()
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            return await dbContext.SACONF.Select(e => e.Factor)
                                        .FirstOrDefaultAsync();
        }

        public async Task<short> GetExchangeType()
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            return await dbContext.SACONF.Select(e => e.EsMoneda)
                                        .FirstOrDefaultAsync();
        }

        /// <summary>
        /// True only when ObliOper equals 1; any other value, or no row at all, gives false.
        /// </summary>
        public async Task<bool> GetOperationTypeAreRequieredValue()
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            return await dbContext.SACONF.Select(e => e.ObliOper).FirstOrDefaultAsync() == 1;
        }

        /// <summary>
        /// Loads the whole first row, or null when the table is empty; query errors reach the
        /// caller unchanged.
        /// </summary>
        public async Task<SACONFEntity?> GetSACONF()
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            try
            {
                return await dbContext.SACONF.FirstOrDefaultAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns MesCurso, or null when SACONF has no row.
        /// </summary>
        public async Task<string?> GetSystemCurrentMonth()
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            return await dbContext.SACONF
                .Select(e => e.MesCurso)
                .FirstOrDefaultAsync();
        }
    }
}
