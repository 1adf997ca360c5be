/*
 * Reads and updates dispatch documents, their items, their serials and their history rows through
 * an Entity Framework context. Each method begins a child Autofac lifetime scope and resolves its
 * own ApplicationDbContext from it, so calls share no context or tracked entities. The two read
 * queries filter by a location code (codUbic). The two write methods each load a document, change
 * item quantities and serial flags, and add history rows: one row for each serial, or one row for
 * the item when it has no serial to process. They then set the document state and save and commit
 * inside one transaction.
 */
using Autofac;
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.DispatchRepository
{
    public class DispatchRepository : IDispatchRepository
    {
        /// <summary>
        /// Parent scope for the child scopes each call opens; components resolved in a child scope,
        /// including the context, are disposed when that scope's using block ends.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public DispatchRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Returns one page of at most 40 matching documents, newest first, together with the total
        /// number of matches. For example, skip 40 returns the second page. If any exception
        /// occurs, the message is written to the console and (null, 0) is returned.
        /// </summary>
        public (ICollection<DispatchEntity>, int) GetAllDocumentsByFilterAndCodUbic(int skip, string filter, string codUbic, bool pendings, bool complete, bool cancelled, DateTime fromDate, DateTime toDate)
        {
            try
            {
                using (var scope = _scope.BeginLifetimeScope())
                {
                    var context = scope.Resolve<ApplicationDbContext>();

                    // The filtered Include limits each returned document to its items at codUbic,
                    // and those items to serials with Dispatched 0. A document qualifies only if
                    // it has an item at that location and its state matches an enabled flag. A
                    // COMPLETO document is also required to have equal invoiced and dispatched
                    // sums over that location's items; for example, 10 invoiced and 10 dispatched
                    // passes. Text matching ignores case, treats null client fields as empty, and
                    // dates are compared by day, so any time on toDate is included.
                    var query = context.RPDispatch
                        .Include(e => e.Items.Where(e => e.CodUbic == codUbic))
                        .ThenInclude(t => t.Serials.Where(e => e.Dispatched == 0))
                        .Where(e =>
                            e.Items.Any(item => item.CodUbic == codUbic)
                            &&
                            (
                                (e.State == (short)DispatchStatus.PENDIENTE && pendings) ||
                                (
                                    e.State == (short)DispatchStatus.PENDIENTE &&
                                    e.Items.Where(e => e.CodUbic == codUbic).Sum(t => t.Invoiced) != e.Items.Where(e => e.CodUbic == codUbic).Sum(t => t.Dispatched) &&
                                    pendings
                                ) ||
                                (e.State == (short)DispatchStatus.COMPLETO && e.Items.Where(e => e.CodUbic == codUbic).Sum(t => t.Invoiced) == e.Items.Where(e => e.CodUbic == codUbic).Sum(t => t.Dispatched) && complete) ||
                                (e.State == (short)DispatchStatus.ANULADO && cancelled)
                            )
                            && (string.IsNullOrEmpty(filter)
                                || e.NumeroD.ToLower().Contains(filter.ToLower())
                                || (e.CodClie ?? string.Empty).ToLower().Contains(filter.ToLower())
                                || (e.DescripClie ?? string.Empty).ToLower().Contains(filter.ToLower()))
                                && e.FechaE.Date >= fromDate.Date && e.FechaE.Date <= toDate.Date);
                    // The list is ordered before Skip and Take so that paging stays stable across
                    // calls; the page size of 40 is fixed here.
                    var documents = query
                        .OrderByDescending(e => e.FechaE)
                        .Skip(skip)
                        .Take(40)
                        .ToList();
                    // The count is of the unpaged query: it is the number of all matching documents.
                    var count = query.Count();

                    return (documents, count);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            // Reached only when the try block threw.
            return (null, 0);
        }

        /// <summary>
        /// Returns the history rows for a document number at one location, newest first. This
        /// method catches nothing, so query errors reach the caller.
        /// </summary>
        public async Task<ICollection<DispatchHistoryEntity>?> GetDispatchHistory(string numeroD, string codUbic)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                return await dbContext.RPDispatchHistory.Where(e => e.NumeroD == numeroD && e.CodUbic == codUbic).OrderByDescending(e => e.Date).ToListAsync();
            }
        }

        /// <summary>
        /// Finds the first document with this number that has any item at codUbic. Unlike the
        /// listing, it loads all of the document's items and serials, whatever their location or
        /// dispatched flag. It returns null when no document matches or the query throws.
        /// </summary>
        public DispatchEntity? GetDocumentsByInvoiceNumberAndCodUbic(string numeroD, string codUbic)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                var context = scope.Resolve<ApplicationDbContext>();
                try
                {
                    return context.RPDispatch
                        .Include(e => e.Items)
                        .ThenInclude(t => t.Serials)
                        .Where(e => e.NumeroD == numeroD && e.Items.Any(item => item.CodUbic == codUbic)).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                return null;
            }
        }

        public async Task<(bool, string)> ReverseDispatchDocument(int dispatchID, string codUbic, string codUsua, string codEsta)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            using (var transaction = dbContext.Database.BeginTransaction())
            {
                try
                {
                    // Only the items at this location are loaded, and only their serials already
                    // marked as dispatched, so the reversal touches nothing else in the document.
                    var dispatch = await dbContext.RPDispatch
                        .Include(e => e.Items.Where(t => t.CodUbic == codUbic))
                        .ThenInclude(e => e.Serials.Where(t => t.Dispatched == 1))
                        .FirstOrDefaultAsync(e => e.ID == dispatchID);
                    foreach (var item in dispatch.Items)
                    {
                        // The negative of the previous quantity is kept in ToDispatch so the
                        // history row can record it. For example, Dispatched 3 becomes ToDispatch
                        // -3 and Dispatched 0.
                        item.ToDispatch = item.Dispatched * -1;
                        item.Dispatched = 0;
                        // Serial-tracked items clear each dispatched serial and log one row per
                        // serial with -1. Other items log a single row carrying the negative
                        // quantity.
                        if (item.Serials.ToList().Where(e => e.Dispatched == 1).Count() > 0)
                        {
                            foreach (var serial in item.Serials.Where(e => e.Dispatched == 1).ToList())
                            {
                                serial.Dispatched = 0;
                                var his = new DispatchHistoryEntity
                                {
                                    CodEsta = codEsta,
                                    CodUsua = codUsua,
                                    CodClie = dispatch.CodClie,
                                    DescripClie = dispatch.DescripClie,
                                    CodItem = item.CodItem,
                                    CodUbic = item.CodUbic,
                                    Date = DateTime.Now,
                                    Descrip1 = item.Descrip1,
                                    Descrip2 = item.Descrip2,
                                    Descrip3 = item.Descrip3,
                                    ExDecimal = item.ExDecimal,
                                    Dispatched = -1,
                                    Marca = item.Marca,
                                    NroLote = item.NroLote,
                                    NumeroD = dispatch.NumeroD,
                                    Refere = item.Refere,
                                    Serial = serial.Serial
                                };
                                dbContext.RPDispatchHistory.Add(his);
                            }
                        }
                        else
                        {
                            var his = new DispatchHistoryEntity
                            {
                                CodEsta = codEsta,
                                CodUsua = codUsua,
                                CodClie = dispatch.CodClie,
                                DescripClie = dispatch.DescripClie,
                                CodItem = item.CodItem,
                                CodUbic = item.CodUbic,
                                Date = DateTime.Now,
                                Descrip1 = item.Descrip1,
                                Descrip2 = item.Descrip2,
                                Descrip3 = item.Descrip3,
                                ExDecimal = item.ExDecimal,
                                Dispatched = item.ToDispatch,
                                Marca = item.Marca,
                                NroLote = item.NroLote,
                                NumeroD = dispatch.NumeroD,
                                Refere = item.Refere
                            };
                            dbContext.RPDispatchHistory.Add(his);
                        }
                    }
                    // A reversed document is no longer fully dispatched.
                    dispatch.State = (short)DispatchStatus.PENDIENTE;
                    // Update marks the loaded graph as modified, so the item, serial and state
                    // changes are written by the single SaveChangesAsync together with the new
                    // history rows.
                    dbContext.RPDispatch.Update(dispatch);
                    await dbContext.SaveChangesAsync();
                    // Commit happens only after the save succeeds. Any exception before it rolls
                    // back the whole reversal and returns false.
                    await transaction.CommitAsync();
                    return (true, "");
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    // The inner exception's message is preferred when present, because Entity
                    // Framework wraps database errors in an outer exception whose inner one
                    // carries the provider's message.
                    return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// The caller's dispatch supplies the quantities to add and the serials to mark. Those
        /// changes are applied to a freshly loaded, tracked copy, matched by item ID and serial ID,
        /// rather than saving the caller's object directly.
        /// </summary>
        public async Task<(bool, string)> UpdateDispatchDocument(DispatchEntity dispatch, string codUsua, string codEsta)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            using (var transaction = dbContext.Database.BeginTransaction())
            {
                try
                {
                    var loadedDispatch = await dbContext.RPDispatch
                        .Include(e => e.Items)
                        .ThenInclude(e => e.Serials)
                        .FirstOrDefaultAsync(e => e.ID == dispatch.ID);

                    // Items with ToDispatch of zero or less are skipped, so they get no quantity
                    // change and no history row.
                    foreach (var item in dispatch.Items.Where(e => e.ToDispatch > 0).ToList())
                    {
                        var loadedItem = loadedDispatch.Items.FirstOrDefault(e => e.ID == item.ID);
                        // The new quantity is added to what the database already holds. For
                        // example, 2 already dispatched plus ToDispatch 3 gives 5.
                        loadedItem.Dispatched += item.ToDispatch;
                        // When the caller's item has serials flagged as dispatched, each one is
                        // flagged on the loaded serial with the same ID and logged as its own
                        // history row with 1. Otherwise a single row records the ToDispatch
                        // quantity.
                        if (item.Serials.ToList().Where(e => e.Dispatched == 1).Count() > 0)
                        {
                            foreach (var serial in item.Serials.Where(e => e.Dispatched == 1).ToList())
                            {
                                loadedItem.Serials.FirstOrDefault(e => e.ID == serial.ID).Dispatched = 1;
                                // Customer, document number and item details in history rows come
                                // from the caller's copy, not from the loaded entity.
                                var his = new DispatchHistoryEntity
                                {
                                    CodUsua = codUsua,
                                    CodEsta = codEsta,
                                    CodClie = dispatch.CodClie,
                                    DescripClie = dispatch.DescripClie,
                                    CodItem = item.CodItem,
                                    CodUbic = item.CodUbic,
                                    Date = DateTime.Now,
                                    Descrip1 = item.Descrip1,
                                    Descrip2 = item.Descrip2,
                                    Descrip3 = item.Descrip3,
                                    ExDecimal = item.ExDecimal,
                                    Dispatched = 1,
                                    Marca = item.Marca,
                                    NroLote = item.NroLote,
                                    NumeroD = dispatch.NumeroD,
                                    Refere = item.Refere,
                                    Serial = serial.Serial
                                };
                                dbContext.RPDispatchHistory.Add(his);
                            }
                        }
                        else
                        {
                            var his = new DispatchHistoryEntity
                            {
                                CodUsua = codUsua,
                                CodEsta = codEsta,
                                CodClie = dispatch.CodClie,
                                DescripClie = dispatch.DescripClie,
                                CodItem = item.CodItem,
                                CodUbic = item.CodUbic,
                                Date = DateTime.Now,
                                Descrip1 = item.Descrip1,
                                Descrip2 = item.Descrip2,
                                Descrip3 = item.Descrip3,
                                ExDecimal = item.ExDecimal,
                                Dispatched = item.ToDispatch,
                                Marca = item.Marca,
                                NroLote = item.NroLote,
                                NumeroD = dispatch.NumeroD,
                                Refere = item.Refere
                            };
                            dbContext.RPDispatchHistory.Add(his);
                        }
                    }
                    // The state is judged over all of the loaded document's items at every
                    // location. For example, 10 invoiced and 10 dispatched gives COMPLETO, while
                    // 10 invoiced and 7 dispatched gives PENDIENTE.
                    var qtyInvoiced = loadedDispatch.Items.Sum(e => e.Invoiced);
                    var qtyDispatched = loadedDispatch.Items.Sum(e => e.Dispatched);
                    if (qtyInvoiced == qtyDispatched)
                        loadedDispatch.State = (short)DispatchStatus.COMPLETO;
                    else
                        loadedDispatch.State = (short)DispatchStatus.PENDIENTE;

                    dbContext.RPDispatch.Update(loadedDispatch);
                    // Quantities, serial flags, history rows and state are saved in one call and
                    // then committed. A failure anywhere rolls all of them back.
                    await dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();

                    return (true, "");
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                }
            }
        }
    }
}
