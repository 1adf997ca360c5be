/*
 * Reads and saves the single CXC configuration row, reporting failure through returned tuples
 * instead of exceptions. Each method opens its own child Autofac scope and resolves an
 * ApplicationDbContext from it, and both are disposed when the call ends. GetCurrentConfiguration
 * returns the first row or null. SaveConfiguration updates that row, or inserts the given entity
 * when the table is empty, inside one transaction.
 */
using Autofac;
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.CXCConfiguratorRepository
{
    public class CXCConfiguratorRepository : ICXCConfiguratorRepository
    {
        /// <summary>
        /// Parent scope that each method opens a child scope from, so every call gets and disposes
        /// its own context.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public CXCConfiguratorRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<(CXCConfiguratorEntity?, bool, string)> GetCurrentConfiguration()
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // Only the first row is read, so an empty table returns (null, true, empty
                        // string); callers must check the entity as well as the flag.
                        var configuration = await dbContext.CXCConfigurator.FirstOrDefaultAsync();

                        return (configuration, true, string.Empty);

                    }
                    catch (Exception ex)
                    {
                        // Failure returns (null, false, message), using the inner exception's
                        // message when one exists, one level deep.
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        public async Task<(bool, string)> SaveConfiguration(CXCConfiguratorEntity newConfiguration)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // The table is treated as holding one configuration, and only the
                            // first row found is changed.
                            var currentConfiguration = await dbContext.CXCConfigurator.FirstOrDefaultAsync();

                            if (currentConfiguration != null)
                            {
                                // Only these three fields are copied; any other values on
                                // newConfiguration are ignored on this path.
                                currentConfiguration.RegisterInBank = newConfiguration.RegisterInBank;
                                currentConfiguration.CodCta = newConfiguration.CodCta;
                                currentConfiguration.TakeAccountInTransaction = newConfiguration.TakeAccountInTransaction;

                                dbContext.CXCConfigurator.Update(currentConfiguration);
                                await dbContext.SaveChangesAsync();
                            }

                            else
                            {
                                // With no existing row, the caller's entity itself is inserted and
                                // tracked by this context.
                                dbContext.CXCConfigurator.Add(newConfiguration);
                                await dbContext.SaveChangesAsync();
                            }

                            await transaction.CommitAsync();
                            return (true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            // Undoes any write made before the failure, so the table is left
                            // unchanged.
                            await transaction.RollbackAsync();
                            return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }
    }
}
