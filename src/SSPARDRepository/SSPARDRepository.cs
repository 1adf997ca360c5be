/*
 * Looks up one SSPARD row by four key values. Each call opens its own child Autofac lifetime scope
 * and resolves an ApplicationDbContext from it, so no context is shared between calls and both are
 * disposed when the method returns.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SSPARDRepository;

public class SSPARDRepository : ISSPARDRepository
{
    private readonly ILifetimeScope _scope;
    public SSPARDRepository(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public async Task<SSPARDEntity> GetPardByParameters(string codParm, int modulo, int parametro, int noData)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();
        // All four values must match, and the first such row is returned; the result is null when
        // none does.
        return await dbContext.SSPARD.FirstOrDefaultAsync(e => e.CodParm == codParm && e.Modulo == modulo && e.Parametro == parametro && e.NoData == noData);
    }
}
