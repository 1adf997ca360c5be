/*
 * Stores, lists, deletes and moves serial-number rows keyed by product, serial and warehouse.
 * Every method begins a child lifetime scope from the injected root scope, resolves an
 * ApplicationDbContext from it, and disposes both when the call ends, so no context is shared
 * between calls. Errors are rethrown to the caller rather than turned into result tuples.
 * TransferSerials is the only method that uses an explicit transaction.
 */
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using Autofac;
using System.Linq.Expressions;

namespace Repository.SASERIRepository
{
    public class SASERIRepository : ISASERIRepository
    {
        /// <summary>
        /// The root scope is never queried directly; it only spawns the per-call child scopes.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public SASERIRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }
        public async Task AddSerial(string codprod, string nroSerial, string warehouse)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // The row takes product, serial and warehouse from the arguments and a
                        // fixed CodSucu; TransferSerials builds its row the same way, so both must
                        // change together.
                        SASERIEntity serial = new SASERIEntity { CodSucu = "00000", CodProd = codprod, CodUbic = warehouse, NroSerial = nroSerial };
                        dbContext.SASERI.Add(serial);
                        await dbContext.SaveChangesAsync();
                        return;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            }
        }

        public async Task<IEnumerable<SASERIEntity>> GetAllSeialsByCodProdAndCodUbic(string codprod, string codubic)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // ToListAsync materializes the rows before the context is disposed at the
                        // end of the using blocks; returning the bare query would fail when
                        // enumerated later.
                        return await dbContext.SASERI.Where(e => e.CodProd == codprod && e.CodUbic == codubic).ToListAsync();
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            }
        }

        public async Task RemoveSerial(string codprod, string nroSerial, string warehouse)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // Matching on all three values leaves the same serial in other warehouses
                        // untouched; if duplicates exist, only the first match is removed.
                        var serialToRemove = await dbContext.SASERI.FirstOrDefaultAsync(e => e.CodProd == codprod && e.NroSerial == nroSerial && e.CodUbic == warehouse);
                        dbContext.SASERI.Remove(serialToRemove);
                        await dbContext.SaveChangesAsync();
                        return;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
            }
        }

        public async Task TransferSerials(string codprod,string nroserial, string warehouseFrom, string warehouseTo)
        {
            using (ILifetimeScope scope = _scope.BeginLifetimeScope())
            {
                using (ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using var transaction = await dbContext.Database.BeginTransactionAsync();
                    try
                    {
                        var oldSerial = await dbContext.SASERI.FirstOrDefaultAsync(e => e.CodProd == codprod && e.NroSerial == nroserial && e.CodUbic == warehouseFrom);
                        dbContext.SASERI.Remove(oldSerial);
                        // Removal is saved on its own before the insert. Both saves commit
                        // together, so a failure in the second leaves the serial in warehouseFrom.
                        await dbContext.SaveChangesAsync();
                        // A new entity is added rather than editing CodUbic on the removed one,
                        // and it gets the fixed CodSucu regardless of what the old row held.
                        var newSerial = new SASERIEntity { CodProd = codprod, CodSucu = "00000", CodUbic = warehouseTo, NroSerial = nroserial };
                        dbContext.SASERI.Add(newSerial);
                        await dbContext.SaveChangesAsync();
                        await transaction.CommitAsync();
                        return;
                    }
                    catch (Exception e)
                    {
                        // When CommitAsync was not reached, disposing the transaction at the end
                        // of its using declaration rolls back both saves.
                        throw e;
                    }
                }
            }
        }
    }
}
