/*
 * Reads operation types from SAOPER, choosing them by single characters of the Rango string, where
 * a "1" at a position marks the row for one use. The list methods use fixed positions: 0 for
 * sales, 1 for purchases, 2 and 3 together for charge and discharge, 4 for transfers. The last two
 * methods take position and value as arguments and return a tuple of result, success flag and
 * error message instead of throwing.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SAOPERRepository;

public class SAOPERRepository(ILifetimeScope scope) : ISAOPERRepository
{
    private readonly ILifetimeScope _scope = scope;

    public async Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForChargeAndDischarge()
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        // Positions 2 and 3 must both hold "1": a Rango of "00110" passes here but not the sales,
        // purchases or transfers filters.
        return await dbContext.SAOPER
            .Where(e => e.Rango.Substring(2, 1) == "1" && e.Rango.Substring(3, 1) == "1")
            .ToListAsync();
    }

    public async Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForPurchases()
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        return await dbContext.SAOPER
            .Where(e => e.Rango.Substring(1, 1) == "1")
            .ToListAsync();
    }

    public async Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForSales()
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        return await dbContext.SAOPER
            .Where(e => e.Rango.Substring(0, 1) == "1")
            .ToListAsync();
    }

    public async Task<IEnumerable<SAOPEREntity>> GetAllOperationTypesForTransfers()
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        return await dbContext.SAOPER
            .Where(e => e.Rango.Substring(4, 1) == "1")
            .ToListAsync();
    }

    /// <summary>
    /// Finds the operation with code codOper whose Rango has the digit rangeValue at rangeIndex;
    /// with rangeIndex 4 and rangeValue 1 only a row whose fifth character is "1" matches. No match
    /// still gives (null, true, empty).
    /// </summary>
    public async Task<(SAOPEREntity?, bool, string)> GetByCodOper(int rangeIndex, int rangeValue, string codOper)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        { 
            var result = await dbContext.SAOPER.FirstOrDefaultAsync(e => e.CodOper == codOper && e.Rango.Substring(rangeIndex, 1) == rangeValue.ToString());
            
            return (result, true, string.Empty);
        }
        catch(Exception ex)
        {
            // The message is the inner exception's when there is one, otherwise the exception's
            // own, and the flag is false.
            return (default!, false, ex.InnerException is null ? ex.Message : ex.InnerException.Message);
        }
    }

    public async Task<(ICollection<SAOPEREntity>?, bool, string)> SearchWithFilter(int rangeIndex, int rangeValue, string filter, int skip)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            // The filter is matched case-insensitively against description or code, and a null or
            // empty filter matches every row; at most 11 rows come back after skipping skip, so
            // skip 20 yields matches 21 to 31.
            var result = await dbContext
                .SAOPER
                .Where(
                    e => 
                             (string.IsNullOrEmpty(filter) || (
                             e.Descrip.ToLower().Contains(filter.ToLower()) || 
                             e.CodOper.ToLower().Contains(filter.ToLower()))
                             )
                             && e.Rango.Substring(rangeIndex, 1) == rangeValue.ToString()
                    )
                .Skip(skip)
                .Take(11)
                .ToListAsync();

            return (result, true, string.Empty);
        }
        catch(Exception ex)
        {
            return (null!, false, ex.InnerException is null ? ex.Message : ex.InnerException.Message);
        }
    }
}
