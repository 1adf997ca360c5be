/*
 * Reads and saves the single CXP configuration row, returning success flags and error text instead
 * of throwing. Every method resolves a fresh ApplicationDbContext from a new child Autofac scope
 * and disposes both afterwards. GetCurrentConfiguration yields the first row or null.
 * SaveConfiguration changes three fields on that row, or adds the supplied entity when none
 * exists, within one transaction.
 */
using Autofac;
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.CXPConfiguratorRepository
{
    public class CXPConfiguratorRepository : ICXPConfiguratorRepository
    {
        /// <summary>
        /// Parent scope from which each call begins a child scope, so no context is shared between
        /// calls.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public CXPConfiguratorRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<(CXPConfiguratorEntity?, bool, string)> GetCurrentConfiguration()
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {

                        // An empty table is not an error: the result is (null, true, empty
                        // string), so callers must test the entity itself.
                        var configuration = await dbContext.CXPConfigurator.FirstOrDefaultAsync();

                        return (configuration, true, string.Empty);

                    }
                    catch (Exception ex)
                    {
                        // On failure the inner exception's message is preferred, one level deep,
                        // and the entity slot is null.
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }
        public async Task<(bool, string)> SaveConfiguration(CXPConfiguratorEntity newConfiguration)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {

                            // Treats the first row as the only configuration; any further rows are
                            // never touched.
                            var currentConfiguration = await dbContext.CXPConfigurator.FirstOrDefaultAsync();

                            if (currentConfiguration != null)
                            {
                                // Just these three values are transferred; other properties of
                                // newConfiguration do not reach the stored row.
                                currentConfiguration.RegisterInBank = newConfiguration.RegisterInBank;
                                currentConfiguration.CodCta = newConfiguration.CodCta;
                                currentConfiguration.TakeAccountInTransaction = newConfiguration.TakeAccountInTransaction;

                                dbContext.CXPConfigurator.Update(currentConfiguration);
                                await dbContext.SaveChangesAsync();
                            }
                            else
                            {
                                // When no row exists, the passed-in entity is added as is and
                                // tracked by this context.
                                dbContext.CXPConfigurator.Add(newConfiguration);
                                await dbContext.SaveChangesAsync();
                            }

                            await transaction.CommitAsync();
                            return (true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            // Rolls back any write made before the exception, so nothing partial
                            // is committed.
                            await transaction.RollbackAsync();
                            return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }
    }
}
