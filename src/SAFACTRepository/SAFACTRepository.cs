/*
 * Reads, inserts and deletes documents kept as a SAFACT header with SAITEMFAC item rows and
 * SASEPRFAC serial rows, linked by NumeroD and TipoFac. Each method opens its own child lifetime
 * scope and resolves an ApplicationDbContext there, so calls share no tracked state. Reads attach
 * child rows to InvoiceItems and Serials by separate queries. Writes report failure as (false,
 * message) instead of throwing.
 */
using Autofac;
using Repository.DBContextFolder;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;

namespace Repository.SAFACTRepository
{
    public class SAFACTRepository : ISAFACTRepository
    {
        /// <summary>
        /// Parent Autofac scope; every call begins a nested scope from it.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public SAFACTRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Deletes the header, its items and its serials in one SaveChangesAsync. A missing header
        /// deletes nothing and still returns (true, "").
        /// </summary>
        public async Task<(bool success, string message)> DeleteInvoiceFile(string numeroD, string tipoFac)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                var invoice = await dbContext.SAFACT
                    .FirstOrDefaultAsync(e => e.NumeroD == numeroD && e.TipoFac == tipoFac);

                if (invoice is not null)
                {
                    // Children match the header's NumeroD plus the given tipoFac.
                    var items = dbContext.SAITEMFAC.Where(e => e.NumeroD == invoice.NumeroD && e.TipoFac == tipoFac).ToList();
                    var serials = dbContext.SASEPRFAC.Where(e => e.NumeroD == invoice.NumeroD && e.TipoFac == tipoFac).ToList();
                    dbContext.SAITEMFAC.RemoveRange(items);
                    dbContext.SASEPRFAC.RemoveRange(serials);
                    dbContext.SAFACT.Remove(invoice);
                    await dbContext.SaveChangesAsync();
                }

                return (true, "");
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Returns one page of up to 40 documents from a branch's warehouses, with children
        /// attached. cantidad counts that page only: with 95 matches and skip 80 it is 15.
        /// </summary>
        public (ICollection<SAFACTEntity> facturas, int cantidad) GetAllDocumentsByDocumentTypeAndFilter(string tipoFac, int branchID, int skip, string filter)
        {
            using var scope = _scope.BeginLifetimeScope();
            var dbContext = scope.Resolve<ApplicationDbContext>();

            try
            {
                // ISNULL makes a null Sucursal match branch 0.
                var sqlAlmacenes = @"
                                SELECT SD.CodUbic FROM SADEPO SD
                                LEFT JOIN SADEPO_01 SD01
	                                ON SD.CodUbic = SD01.CodUbic
                                WHERE ISNULL(Sucursal, 0) = @p0";

                List<string> branchWarehouses = dbContext.Database.SqlQueryRaw<string>(sqlAlmacenes, branchID).ToList();

                // Headers must have the literal type "E" and a branch warehouse. A null or empty
                // filter keeps all of them; otherwise a case-insensitive substring of NumeroD,
                // CodClie, Descrip or CodVend must match. Ordering by FechaE before Skip/Take
                // gives the pages a fixed date order.
                var transferencias = dbContext.SAFACT.Where(e => e.TipoFac == "E" && branchWarehouses.Contains(e.CodUbic) && (filter == null || filter == "" || (e.NumeroD??string.Empty).ToLower().Contains(filter.ToLower())
                || (e.CodClie ?? string.Empty).ToLower().Contains(filter.ToLower())
                || (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower())
                || (e.CodVend ?? string.Empty).ToLower().Contains(filter.ToLower()))).
                    OrderBy(e => e.FechaE).Skip(skip).Take(40)
                    .ToList();

                // Each header costs two more queries, which use the tipoFac argument.
                foreach (var factura in transferencias)
                {
                    factura.InvoiceItems = dbContext.SAITEMFAC.Where(e => e.NumeroD == factura.NumeroD && e.TipoFac == tipoFac).ToList();
                    factura.Serials = dbContext.SASEPRFAC.Where(e => e.NumeroD == factura.NumeroD && e.TipoFac == tipoFac).ToList();
                }

                int cantidad = transferencias.Count();

                return (transferencias, cantidad);
            }
            catch (Exception ex)
            {
                // The caller gets (null, 0), so it must check for null.
                Console.WriteLine(ex.Message);
                return (null,0);
            }
        }

        public SAFACTEntity GetDocumentsByDocumentTypeAndInvoiceNumber(string tipoFac, string numeroD)
        {
            using var scope = _scope.BeginLifetimeScope();
            var dbContext = scope.Resolve<ApplicationDbContext>();

            try
            {
                // With no match, invoice is null and the next line throws; the catch then returns
                // null.
                var invoice = dbContext.SAFACT.Where(e => e.TipoFac == tipoFac && e.NumeroD == numeroD).FirstOrDefault()!;

                invoice.InvoiceItems = dbContext.SAITEMFAC.Where(e => e.NumeroD == invoice.NumeroD && e.TipoFac == tipoFac).ToList();
                invoice.Serials = dbContext.SASEPRFAC.Where(e => e.NumeroD == invoice.NumeroD && e.TipoFac == tipoFac).ToList();

                return invoice;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null!;
            }
        }

        /// <summary>
        /// Stamps each item and serial with the header's CodSucu, NumeroD and TipoFac, then saves
        /// inside one explicit transaction.
        /// </summary>
        public async Task<(bool success, string message)> InsertNewInvoiceFile(SAFACTEntity safact)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = dbContext.Database.BeginTransaction();
            try
            {
                await dbContext.SAFACT.AddAsync(safact);

                foreach (var item in safact.InvoiceItems)
                {
                    item.CodSucu = safact.CodSucu;
                    item.NumeroD = safact.NumeroD;
                    item.TipoFac = safact.TipoFac;
                }

                foreach (var serial in safact.Serials)
                {
                    serial.CodSucu = safact.CodSucu;
                    serial.NumeroD = safact.NumeroD;
                    serial.TipoFac = safact.TipoFac;
                }

                await dbContext.SaveChangesAsync();
                // Commits only after the save succeeds; any earlier exception rolls the whole
                // insert back.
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
