/*
 * Reads an instance's ORDERBYFIELD from the VW_ADM_INSTANCIAS view through a context resolved in a
 * per-call child Autofac scope.
 */
using Autofac;
using Entities.SAINTEntities;
using Entities.SAINTDtos;
using Repository.DBContextFolder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;


namespace Repository.SAINSTARepository
{
    public class SAINSTARepository : ISAINSTARepository
    {
        private readonly ILifetimeScope _scope;

        public SAINSTARepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Takes the first row with the given CodInst; a missing row or a null field gives an empty
        /// string, never null.
        /// </summary>
        public async Task<string> GetORDERBYFIELDByCodInst(int codInst)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            return await dbContext.VW_ADM_INSTANCIAS
                .Where(e => e.CodInst == codInst)
                .Select(e => e.ORDERBYFIELD)
                .FirstOrDefaultAsync() ?? string.Empty;
        }
    }
}
