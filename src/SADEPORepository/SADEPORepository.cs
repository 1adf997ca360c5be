/*
 * Reads depot records from the SADEPO table for lookups and lists. Each method opens a child
 * lifetime scope from the injected Autofac scope and resolves its own ApplicationDbContext there,
 * so calls share no context and each context is disposed with its scope. The paged search is built
 * with LINQ. The branch listing uses raw SQL joined to a table whose name comes from the
 * additional-tables repository. Failures are written to the console and reported through the
 * returned tuple instead of being thrown.
 */
using Autofac;
using Entities.APPDtos;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.AdditionalSAINTTablesRepository;
using Repository.DBContextFolder;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Repository.SADEPORepository
{
    public class SADEPORepository : ISADEPORepository
    {
        private readonly ILifetimeScope _scope;
        private readonly IAdditionalSAINTTablesRepository _additionalSAINTTablesRepository;

        public SADEPORepository(ILifetimeScope scope, IAdditionalSAINTTablesRepository additionalSAINTTablesRepository)
        {
            _scope = scope;
            _additionalSAINTTablesRepository = additionalSAINTTablesRepository;
        }

        /// <summary>
        /// Returns one page of at most 30 active depots ordered by CodUbic, plus the total number
        /// that match. For example, with skip 30 and 75 matches, the page holds matches 31 to 60
        /// and the count is 75.
        /// </summary>
        public async Task<(ObservableCollection<SADEPOEntity> Warehouses, int BulkNumber)> GetAllActiveWarehouses(int skip, string filter)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                var dbContext = scope.Resolve<ApplicationDbContext>();
                try
                {
                    // A null or empty filter keeps every active depot. Otherwise the filter is a
                    // case-insensitive substring match on CodUbic or Descrip, and null columns are
                    // treated as empty strings.
                    var query = dbContext.SADEPO
                                         .Where(e => e.Activo == 1 && (string.IsNullOrEmpty(filter) || ((e.CodUbic ?? string.Empty).ToLower().Contains(filter.ToLower()) || (e.Descrip ?? string.Empty).ToLower().Contains(filter.ToLower()))));
                    var warehouses = new ObservableCollection<SADEPOEntity>(query
                                                                        .OrderBy(e => e.CodUbic)
                                                                        .Skip(skip)
                                                                        .Take(30)
                                                                        .ToList());

                    // The count is of the unpaged query: it is the number of all matching warehouses.
                    var bulkNumber = query.Count();

                    return (warehouses, bulkNumber);
                }
                catch (Exception ex)
                {
                    // Any failure is reported as a null collection with a count of 0.
                    Console.WriteLine(ex.Message);
                    return (null, 0);
                }
            }
        }

        public async Task<(ObservableCollection<SADEPOEntity> Collection, bool Success, string ErrorMessage)> GetAllActiveWarehousesByBranchID(int branchID)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                var dbContext = scope.Resolve<ApplicationDbContext>();
                try
                {
                    // The branch table name is spliced into the SQL text because a table name
                    // cannot be passed as a parameter; only branchID is sent as a SqlParameter.
                    var branchTableName = await _additionalSAINTTablesRepository.GetBranchTableName();

                    // The LEFT JOIN with ISNULL makes a depot that has no row in the branch table
                    // count as branch 0.
                    var query = $@"
                            SELECT SD.*
                            FROM SADEPO SD
                            LEFT JOIN {branchTableName} SD1 ON SD1.CodUbic = SD.CodUbic
                            WHERE SD.Activo = 1 AND ISNULL(SD1.Sucursal, 0) = @branchID
                            ORDER BY SD.CodUbic";

                    return (new ObservableCollection<SADEPOEntity>(await dbContext.SADEPO.FromSqlRaw(query,
                    new Microsoft.Data.SqlClient.SqlParameter("@branchID", branchID))
                    .ToListAsync()), Success: true, ErrorMessage: "");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return (null, false, ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns only an active depot with exactly this CodUbic. When none matches, Item is null
        /// while Success is still true, so callers must check both.
        /// </summary>
        public async Task<(SADEPOEntity? Item, bool Success, string ErrorMessage)> SearchByCodDepo(string codDepo)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                var dbContext = scope.Resolve<ApplicationDbContext>();

                try
                {
                    return (await dbContext.SADEPO.Where(e => e.Activo == 1 && e.CodUbic == codDepo).FirstOrDefaultAsync(), Success: true, ErrorMessage: "");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return (null, false, ex.Message);
                }
            }
        }
    }
}
