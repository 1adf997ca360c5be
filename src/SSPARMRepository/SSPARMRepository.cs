/*
 * Fetches one SSPARM row by three key values, resolving a fresh ApplicationDbContext inside its
 * own child lifetime scope; both are disposed when the call ends.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SSPARMRepository;

public class SSPARMRepository : ISSPARMRepository
{
    private readonly ILifetimeScope _scope;
    public SSPARMRepository(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public async Task<SSPARMEntity?> GetParmByParameters(string codParm, int modulo, int parametro)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();
        // Null when no row matches all three values.
        return await dbContext.SSPARM.FirstOrDefaultAsync(e => e.CodParm == codParm && e.Modulo == modulo && e.Parametro == parametro);
    }
}
