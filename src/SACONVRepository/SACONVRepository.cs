/*
 * Fetches an active covenant by code together with its Items, reporting failures through a result
 * tuple instead of exceptions.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SACONVRepository
{
    public class SACONVRepository : ISACONVRepository
    {
        private readonly ILifetimeScope _scope;

        public SACONVRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<(SACONVEntity? result, bool success, string exMsg)> SearchCovenantByCodConv(string codConv)
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            try
            {
                // A match needs Activo equal to 1 and the current time between FechaE and FechaV,
                // both ends inclusive; Include loads the Items in the same query.
                SACONVEntity? result = await dbContext.SACONV
                                                    .Include(c => c.Items)
                                                    .FirstOrDefaultAsync(c => c.CodConv == codConv && c.Activo == 1
                                                                        && DateTime.Now >= c.FechaE && DateTime.Now <= c.FechaV);

                // A null result with success true means no valid covenant, unlike the false
                // returned when the query fails.
                return (result, true, "");
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }
    }
}
