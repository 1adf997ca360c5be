/*
 * Looks up products in SAPROD and updates a product's Compro amount, with the searches keeping
 * only rows where EsEnser is 0 and Activo is 1. The lookups by code or description return at most
 * two rows, the code lookup falling back to alternate codes in SACODBAR, while the paged listing
 * returns one page plus the total count. The search methods write any exception to the console and
 * return null (or null and 0) instead of throwing, while the price and Compro methods let
 * exceptions reach the caller.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using Utilities;

namespace Repository.SAPRODRepostiroy;

public class SAPRODRepository(ILifetimeScope scope) : ISAPRODRepository
{
    private readonly ILifetimeScope _scope = scope;

    public ICollection<SAPRODEntity> FindByCodProd(string codProd)
    {
        using var scope = _scope.BeginLifetimeScope();
        var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            // Code matching is by substring, so "12" also matches "A120"; Take(2) caps the list at
            // two rows.
            var result = dbContext.SAPROD
                .Where(e => e.EsEnser == 0 && e.Activo == 1 && e.CodProd.Contains(codProd))
                .Take(2)
                .ToList();

            // When no product code matches, the input is tried as an alternate code in SACODBAR
            // and the product search is repeated with the code it maps to. An unknown alternate
            // code leaves the list empty.
            if (result.Count == 0)
            {
                var codBar = dbContext.SACODBAR.FirstOrDefault(e => e.CodAlte == codProd);
                if (codBar is not null)
                    result = dbContext.SAPROD.Where(e => e.EsEnser == 0 && e.Activo == 1 && e.CodProd.Contains(codBar.CodProd)).Take(2).ToList();
            }

            return result;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null!;
        }
    }

    public ICollection<SAPRODEntity> FindByDescrip(string descrip)
    {
        using var scope = _scope.BeginLifetimeScope();
        var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            // Substring match on the description, capped at two rows like the code lookup.
            return dbContext.SAPROD
                .Where(e => e.EsEnser == 0 && e.Activo == 1 && e.Descrip.Contains(descrip))
                .Take(2)
                .ToList();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null!;
        }
    }

    public async Task<(ICollection<SAPRODEntity>? allActiveProducts, int productsCount)> GetAllActiveProducts(int skip, string filter)
    {
        using var scope = _scope.BeginLifetimeScope();
        var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            // The filter is compared case-insensitively against CodProd, Descrip, Marca and
            // Refere, with null fields read as empty; a null or empty filter keeps every active
            // product.
            var query = dbContext.SAPROD
                .Where(e => e.EsEnser == 0 && e.Activo == 1 && (string.IsNullOrEmpty(filter) ||
                (e.CodProd ?? string.Empty).ToLower().Contains(filter.ToLower()) ||
                (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower()) ||
                (e.Marca ?? string.Empty).ToLower().Contains(filter.ToLower()) ||
                (e.Refere ?? string.Empty).ToLower().Contains(filter.ToLower())));

            // Ordering by CodProd gives the pages a fixed sequence of 40 products each, so skip 40
            // returns the 41st to 80th.
            var allActiveProducts = query
                .OrderBy(e => e.CodProd)
                .Skip(skip)
                .Take(40)
                .ToList();

            // The count is of the unpaged query: it is the number of all matching products.
            var allActiveProductsCount = query.Count();

            return (allActiveProducts, allActiveProductsCount);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return (null!, 0);
        }
    }

    public async Task<(decimal, decimal, decimal)> GetPricesOfProductByCodProd(string codProd)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        var result = await dbContext.SAPROD
                .FirstOrDefaultAsync(e => e.CodProd == codProd);

        // An unknown product has no prices: all three come back as 0.
        return (result?.Precio1 ?? 0, result?.Precio2 ?? 0, result?.Precio3 ?? 0);
    }

    /// <summary>
    /// Adds ammount to the product's Compro and saves; Compro 5 plus 3 becomes 8, and a negative
    /// amount lowers it. An unknown code changes nothing and raises no error.
    /// </summary>
    public async Task SumCommittedAmmount(string codProd, decimal ammount)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            var product = await dbContext.SAPROD.FirstOrDefaultAsync(e => e.CodProd == codProd);
            if (product is not null)
            {
                product.Compro = product.Compro + ammount;
                dbContext.SAPROD.Update(product);
                await dbContext.SaveChangesAsync();
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}
