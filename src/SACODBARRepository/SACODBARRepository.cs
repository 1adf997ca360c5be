/*
 * Lists the alternate codes in SACODBAR for one product, opening a child Autofac scope per call so
 * each query uses its own ApplicationDbContext.
 */
using Autofac;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SACODBARRepository
{
    public class SACODBARRepository : ISACODBARRepository
    {
        private readonly ILifetimeScope _scope;

        public SACODBARRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Matches codprod exactly and returns every CodAlte found; no match gives an empty
        /// collection, not null.
        /// </summary>
        public ICollection<string> SearchAllCodBarsByCodProd(string codprod)
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();

            // The spread runs the query into a list while the context is still alive, before both
            // usings dispose it.
            return [.. dbContext.SACODBAR
                                .Where(x => x.CodProd == codprod)
                                .Select(x => x.CodAlte)];
        }
    }
}
