using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using Autofac;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Repository.SAPROVRepository
{
    /// <summary>
    /// Implementation of the provider repository interface
    /// </summary>
    public class SAPROVRepository : ISAPROVRepository
    {
        private readonly ILifetimeScope _scope;

        /// <summary>
        /// Constructor that receives a lifetime scope instance
        /// </summary>
        /// <param name="scope">Lifetime scope</param>
        public SAPROVRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Adds a new provider asynchronously
        /// </summary>
        /// <param name="provider">Provider to add</param>
        /// <returns>A tuple with the operation result, success indicator and error message</returns>
        public async Task<(bool success, string errorMessage)> AddAsync(SAPROVEntity provider)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    // The explicit transaction wraps one SaveChanges; any failure is rolled back
                    // and reported through the tuple instead of thrown.
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            dbContext.SAPROV.Add(provider);
                            await dbContext.SaveChangesAsync();
                            await transaction.CommitAsync();
                            return (true, "");
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            // Callers must check success; the exception itself never reaches them.
                            return (false, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a provider asynchronously
        /// </summary>
        /// <param name="codProv">Provider code</param>
        /// <returns>A tuple with the operation result, success indicator and error message</returns>
        public async Task<(bool AccessSuccesfull, string ErrorMesage)> DeleteAsync(string codProv)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // If no provider has this code, provider is null, Remove throws, and
                            // the caller gets false with that exception's message.
                            var provider = await dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == codProv);
                            dbContext.SAPROV.Remove(provider);
                            await dbContext.SaveChangesAsync();
                            await transaction.CommitAsync();
                            return (true, "");
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            return (false, ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets all providers with optional filtering and pagination
        /// </summary>
        /// <param name="filter">Text filter (optional)</param>
        /// <param name="onlyWithBalance">Filter by balance greater than zero</param>
        /// <param name="skip">Number of records to skip for pagination</param>
        /// <param name="take">Number of records to take for pagination</param>
        /// <returns>A tuple with the collection of providers, the number of all matching providers, success indicator and error message</returns>
        public async Task<(ICollection<SAPROVEntity> Data, int TotalCount, bool success, string errorMessage)> GetAllWithFilterAsync(
            string filter,
            bool onlyWithBalance,
            int skip,
            int take)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    // An empty or null filter matches every row; otherwise the text is searched
                    // case-insensitively in CodProv, Descrip and ID3, with null columns treated as
                    // empty.
                    var query = dbContext.SAPROV
                        .Where(e => (string.IsNullOrEmpty(filter)
                            || (e.CodProv ?? string.Empty).ToLower().Contains(filter.ToLower())
                            || (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower())
                            || (e.ID3 ?? string.Empty).ToLower().Contains(filter.ToLower()))
                            && (!onlyWithBalance || e.Saldo > 0));

                    // The count is of the unpaged query: it is the number of all matching providers.
                    int totalCount = await query.CountAsync();
                    List<SAPROVEntity> providers = await query
                        .OrderBy(e => e.CodProv)
                        .AsQueryable()
                        .Skip(skip)
                        .Take(take)
                        .ToListAsync();

                    return (Data: providers, TotalCount: totalCount, success: true, errorMessage: "");
                }
                catch (Exception ex)
                {
                    // Data is null on failure, so callers must check success before reading it.
                    return (Data: null, TotalCount: 0, success: false, errorMessage: ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets a provider by its code asynchronously
        /// </summary>
        /// <param name="codProv">Provider code</param>
        /// <returns>A tuple with the retrieved provider, success indicator and error message</returns>
        public async Task<(SAPROVEntity provider, bool success, string errorMessage)> GetByCodProvAsync(
            string codProv)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // A code with no match still reports success, with provider set to null.
                        var provider = await dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == codProv);
                        return (provider, true, "");
                    }
                    catch (Exception e)
                    {
                        return (null, false, e.Message);
                    }
                }
            }
        }
    }
}
