/*
 * Looks up one SAACAMPOSEntity row by its CodTbl and NumGrp values, using a child Autofac scope
 * and a freshly resolved ApplicationDbContext that are both disposed after the query.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SAACAMPOSRepository
{
    public class SAACAMPOSRepository : ISAACAMPOSRepository
    {
        private readonly ILifetimeScope _scope;

        public SAACAMPOSRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }
        public async Task<(SAACAMPOSEntity?, bool, string)> GetSAACAMPOByCodTblAndNumGrp(string codTbl, int numGrp)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        var data = await dbContext.SAACAMPOS.FirstOrDefaultAsync(e => e.CodTbl == codTbl && e.NumGrp == numGrp);
                        // No matching row gives null data with success true.
                        return (data, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        // Only the outer exception message is returned here, so a wrapped provider
                        // error shows just the wrapper's text.
                        return (null, false, ex.Message);
                    }
                }
            }
        }
    }
}
