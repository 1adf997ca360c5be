/*
 * Finds the station code for the machine running the program by matching SAESTA.Descrip against
 * the machine name; if no row matches, it returns an empty string rather than null.
 */
using Autofac;
using Repository.DBContextFolder;
using System;
using System.Linq;

namespace Repository.SAESTARepository
{
    public class SAESTARepository : ISAESTARepository
    {
        private readonly ILifetimeScope _scope;

        public SAESTARepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public string GetCurrentCodEsta()
        {
            using var scope = _scope.BeginLifetimeScope();
            var dbContext = scope.Resolve<ApplicationDbContext>();

            return dbContext.SAESTA.Where(e => e.Descrip == Environment.MachineName).Select(e => e.CodEsta).FirstOrDefault() ?? "";
        }
    }
}
