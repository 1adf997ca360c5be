/*
 * Reads sale services from the SASERV table, either as short lookups or as a paged search with a
 * total count. Each method opens a child Autofac lifetime scope from the injected one and resolves
 * its own ApplicationDbContext, so no context is shared between calls. Only rows with Activo and
 * EsVenta both equal to 1 are returned. Errors are written to the console and reported as a null
 * result, or as a null collection with count 0 in the paged search.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using System.Collections.ObjectModel;

namespace Repository.SASERVRepository
{
    public class SASERVRepository : ISASERVRepository
    {
        private ILifetimeScope _scope;

        public SASERVRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }
        /// <summary>
        /// Matches any active sale service whose code contains codServ and returns at most two
        /// rows; an empty list means no match, while null means the query threw.
        /// </summary>
        public ICollection<SASERVEntity> FindByCodServ(string codServ)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                return dbContext.SASERV.Where(e => e.Activo == 1 && e.EsVenta == 1 && e.CodServ.Contains(codServ)).Take(2).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Works like FindByCodServ but matches on Descrip, again returning at most two rows.
        /// </summary>
        public ICollection<SASERVEntity> FindByDescrip(string descrip)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                return dbContext.SASERV.Where(e => e.Activo == 1 && e.EsVenta == 1 && e.Descrip.Contains(descrip)).Take(2).ToList();
            }
            catch (Exception ex)

            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        public async Task<(ObservableCollection<SASERVEntity> sasservCol, int count)> GetAllActiveServices(int skip, string filter)
        {
            using var scope = _scope.BeginLifetimeScope();

            ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // The filter is case-insensitive over the code and three description fields, with
                // null fields counting as empty; a null or empty filter keeps every active sale
                // service.
                var query = dbContext.SASERV.Where(e => e.Activo == 1 && e.EsVenta == 1 && (string.IsNullOrEmpty(filter) || (e.CodServ ?? string.Empty).ToLower().Contains(filter.ToLower()) || (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower()) || (e.Descrip2 ?? string.Empty).ToLower().Contains(filter.ToLower()) || (e.Descrip3 ?? string.Empty).ToLower().Contains(filter.ToLower())));
                // Pages hold 30 rows ordered by CodServ, so skip 60 returns rows 61 to 90.
                ObservableCollection<SASERVEntity> sasservCol = new ObservableCollection<SASERVEntity>(await query.OrderBy(e => e.CodServ).Skip(skip).Take(30).ToListAsync());

                // The count is of the unpaged query: it is the number of all matching services.
                int count = await query.CountAsync();
                if (count > 0)
                {
                    // For each service on the page, an SAPROD row keyed by the same code is looked
                    // up and, if one is found, reloaded from the database; these rows are not part
                    // of the returned tuple.
                    foreach (var entity in sasservCol)
                    {
                        var prodEntity = dbContext.SAPROD.Find(entity.CodServ);
                        if (prodEntity != null)
                        {
                            dbContext.Entry(prodEntity).Reload();
                        }
                    }
                }

                return (sasservCol, count);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return (null, 0);
            }
        }
    }
}
