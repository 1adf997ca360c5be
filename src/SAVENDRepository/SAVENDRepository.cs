/*
 * Reads sellers from SAVEND, either one by code or as a filtered page with a total count. Each
 * method resolves its own ApplicationDbContext in a child lifetime scope. Failures return success
 * false with the exception's own message, and a missing seller in the single lookup returns a null
 * entity with success true.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SAVENDRepository
{
    public class SAVENDRepository : ISAVENDRepository
    {
        private ILifetimeScope _scope;

        public SAVENDRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<(SAVENDEntity entity, bool success, string message)> GetSellerByCodVend(string codVend)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                SAVENDEntity savendEntity = await dbContext.SAVEND.FirstOrDefaultAsync(e => e.CodVend == codVend);

                return (savendEntity, true, "");
            }
            catch (Exception ex)
            {
                return (null, false, ex.Message);
            }
        }

        public async Task<(ICollection<SAVENDEntity> savendCollection, int count, bool success, string message)> GetAllSellersWithFilterAsync(string filter, int skip)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // Matching on code or description is case-insensitive, with null fields treated as
                // empty; a null or empty filter keeps every seller.
                var query = dbContext
                    .SAVEND
                    .Where(e => string.IsNullOrEmpty(filter) || (e.CodVend ?? string.Empty).ToLower().Contains(filter.ToLower()) || (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower()));

                // The count is of the unpaged query: it is the number of all matching sellers.
                int count = await query.CountAsync();
                // Pages hold 40 rows ordered by CodVend, so skip 40 gives the second page, and a
                // skip past the count yields an empty list.
                List<SAVENDEntity> savendCollection = await query
                    .OrderBy(e => e.CodVend)
                    .AsQueryable()
                    .Skip(skip)
                    .Take(40)
                    .ToListAsync();

                return (savendCollection, count, true, "");
            }
            catch (Exception ex)
            {
                // A count of 0 here does not mean there are no sellers, so callers should check
                // success.
                return (null, 0, false, ex.Message);
            }
        }
    }
}
