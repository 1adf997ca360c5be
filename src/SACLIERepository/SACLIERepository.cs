/*
 * Reads and writes SACLIE clients through ApplicationDbContext. Each call begins an Autofac child
 * scope, resolves the context from it and disposes both before returning. The three writes each
 * wrap one SaveChangesAsync in a transaction: they return (true, "") on commit, or roll back and
 * return (false, exception message) instead of throwing. The paged search and the lookup also
 * catch errors and report them through a flag. GetClientHistory lists the client's SAACXC
 * documents and lets any exception through.
 */
using Entities.APPDtos;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using Autofac;

namespace Repository.SACLIERepository
{
    /// <summary>
    /// Implementation of the client repository interface, the twin of the provider repository
    /// </summary>
    public class SACLIERepository : ISACLIERepository
    {
        /// <summary>
        /// Parent scope from which every method begins and ends its own child scope.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public SACLIERepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Any exception from the save, for example one raised by the database, rolls the
        /// transaction back and comes back as its message.
        /// </summary>
        public async Task<(bool, string)> AddClientAsync(SACLIEEntity client)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            dbContext.SACLIE.Add(client);
                            await dbContext.SaveChangesAsync();
                            // Commit only after the save succeeds; a transaction disposed without
                            // a commit is rolled back, and the insert would be lost.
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
        /// Update marks the whole passed entity as modified, so every mapped column is written from
        /// it, not just the changed ones. If no row matches, the save throws, and the call returns
        /// (false, message).
        /// </summary>
        public async Task<(bool, string)> UpdateClientAsync(SACLIEEntity client)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            dbContext.SACLIE.Update(client);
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
        /// With no client for codclie, client is null and Remove throws, so the call ends in
        /// rollback and returns (false, message), not success.
        /// </summary>
        public async Task<(bool, string)> DeleteClientAsync(string codclie)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == codclie);
                            dbContext.SACLIE.Remove(client!);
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
        /// A row passes when filter is null or empty, or when filter appears, ignoring case, inside
        /// CodClie, Descrip or ID3, with null columns treated as empty. With onlyWithBalance set,
        /// it also needs Saldo above 0. Example: 25 matches with skip 20 and take 10 return 5
        /// clients and a total of 25.
        /// </summary>
        public async Task<(ICollection<SACLIEEntity>, int, bool, string)> GetAllClientsWithFilterAsync(string filter, bool onlyWithBalance, int skip, int take)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    var query = dbContext.SACLIE
                        .Where(e => (string.IsNullOrEmpty(filter)
                            || (e.CodClie ?? string.Empty).ToLower().Contains(filter.ToLower())
                            || (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower())
                            || (e.ID3 ?? string.Empty).ToLower().Contains(filter.ToLower()))
                            && (!onlyWithBalance || e.Saldo > 0));

                    // The count is of the unpaged query: it is the number of all matching clients.
                    int totalCount = await query.CountAsync();
                    // Ordering by CodClie before Skip and Take keeps each page's contents fixed
                    // between calls.
                    List<SACLIEEntity> clients = await query
                        .OrderBy(e => e.CodClie)
                        .Skip(skip)
                        .Take(take)
                        .ToListAsync();

                    return (clients, totalCount, true, "");
                }
                catch (Exception ex)
                {
                    // On error the list is null, not empty, so callers must test the flag before
                    // using it.
                    return (null!, 0, false, ex.Message);
                }
            }
        }

        /// <summary>
        /// An unknown codclie gives (null, true, ""); the flag only says the query ran, not that a
        /// client was found.
        /// </summary>
        public async Task<(SACLIEEntity, bool, string)> GetClientByCodClieAsync(string codclie)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == codclie);
                        return (client!, true, "");
                    }
                    catch (Exception e)
                    {
                        return (null!, false, e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The client's receivable documents, newest first.
        /// </summary>
        public ICollection<ClientHistoryDto> GetClientHistory(string codclie)
        {
            // Synchronous with no catch, so a database error reaches the caller as an exception.
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            // Documents with the same FechaE are ordered by NroUnico, highest first, so a date's
            // documents always come back in the same order.
            return dbContext.SAACXC
                .Where(e => e.CodClie == codclie)
                .OrderByDescending(e => e.FechaE)
                .ThenByDescending(e => e.NroUnico)
                .Select(e => new ClientHistoryDto
                {
                    FechaE = e.FechaE,
                    TipoCXC = e.TipoCXC,
                    NumeroD = e.NumeroD,
                    Document = e.Document,
                    Monto = e.Monto,
                    Saldo = e.Saldo
                })
                .ToList();
        }
    }
}
