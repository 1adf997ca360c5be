/*
 * Reads and changes product stock per depot in the SAEXIS table. Most reads give the available
 * quantity, Existen minus CantCom (or ExUnidad minus UnidCom for units), either for one depot or
 * summed over the depots of a branch. Stock movements go through the TR_ADM_UPDATE_EXISTENCIAS
 * stored procedure, with a negative amount to take stock out and a positive one to put it in.
 * Reservations change committed quantities directly through tracked entities. Each method resolves
 * a fresh ApplicationDbContext from a child Autofac scope, and the writing methods wrap their work
 * in a transaction that is rolled back and rethrown on failure.
 */
using Entities.APPDtos;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;

namespace Repository.SAEXISRepository
{
    public class SAEXISRepository : ISAEXISRepository
    {
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// Each method begins its own child scope from this one and disposes both the scope and the
        /// context it resolved before returning.
        /// </summary>
        public SAEXISRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Returns Existen minus CantCom for the product in one depot; for example, 12 on hand with
        /// 3 committed gives 9. With no matching row, FirstOrDefault yields decimal 0.
        /// </summary>
        public decimal GetCurrentExistence(string codProd, string codUbic)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                return dbContext.SAEXIS
                    .Where(f => f.CodProd == codProd && f.CodUbic == codUbic)
                    .Select(e => e.Existen - e.CantCom)
                    .FirstOrDefault();
            }
        }
        /// <summary>
        /// Same lookup as GetCurrentExistence, but on the unit columns: ExUnidad minus UnidCom.
        /// </summary>
        public decimal GetCurrentExistenceUnd(string codProd, string codUbic)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                return dbContext.SAEXIS
                    .Where(f => f.CodProd == codProd && f.CodUbic == codUbic)
                    .Select(e => e.ExUnidad - e.UnidCom)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Moves a quantity from depot codUbicF to codUbicT by running the stored procedure twice
        /// in one transaction. Moving 5 sends -5 to the source and +5 to the destination, so a
        /// failure in either call rolls back both.
        /// </summary>
        public async Task TransferMerchandise(string codprod, decimal quantity, string codUbicF, string codUbicT, DateTime dateI, short itIsUnity)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            using (var transaction = dbContext.Database.BeginTransaction())
            {
                try
                {
                    var codProdParam = new SqlParameter("@CodProd", codprod);
                    var codUbicFParam = new SqlParameter("@CodUbicF", codUbicF);
                    var codUbicTParam = new SqlParameter("@CodUbicT", codUbicT);
                    var amountFParam = new SqlParameter("@AmountF", quantity * -1);
                    var amountTParam = new SqlParameter("@AmountT", quantity);
                    // itIsUnity is passed as is to the procedure's units argument, with the same
                    // value for both calls.
                    var useUnitsParam = new SqlParameter("@UseUnitsParam", itIsUnity);
                    var dateIParam = new SqlParameter("@DateI", dateI);

                    var queryF = @"EXEC TR_ADM_UPDATE_EXISTENCIAS '00000', @CodProd, @CodUbicF, @AmountF, @UseUnitsParam, @DateI";
                    var queryT = @"EXEC TR_ADM_UPDATE_EXISTENCIAS '00000', @CodProd, @CodUbicT, @AmountT, @UseUnitsParam, @DateI";

                    await dbContext.Database.ExecuteSqlRawAsync(queryF, codProdParam, codUbicFParam, amountFParam, useUnitsParam, dateIParam);
                    await dbContext.Database.ExecuteSqlRawAsync(queryT, codProdParam, codUbicTParam, amountTParam, useUnitsParam, dateIParam);

                    await dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    // After the rollback the exception goes to the caller, so callers see the
                    // failure itself rather than a status tuple.
                    await transaction.RollbackAsync();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Takes a quantity out of depot codUbicF with one call to the stored procedure using the
        /// negated amount, inside its own transaction.
        /// </summary>
        public async Task DischargeMerchandise(string codprod, decimal quantity, string codUbicF, DateTime dateI, short itIsUnity)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            using (var transaction = dbContext.Database.BeginTransaction())
            {
                try
                {
                    var codProdParam = new SqlParameter("@CodProd", codprod);
                    var codUbicFParam = new SqlParameter("@CodUbicF", codUbicF);
                    var amountFParam = new SqlParameter("@AmountF", quantity * -1);
                    var useUnitsParam = new SqlParameter("@UseUnitsParam", itIsUnity);
                    var dateIParam = new SqlParameter("@DateI", dateI);

                    var queryF = @"EXEC TR_ADM_UPDATE_EXISTENCIAS '00000', @CodProd, @CodUbicF, @AmountF, @UseUnitsParam, @DateI";

                    await dbContext.Database.ExecuteSqlRawAsync(queryF, codProdParam, codUbicFParam, amountFParam, useUnitsParam, dateIParam);

                    await dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Adds a quantity to depot codUbicT with one call to the stored procedure using the
        /// positive amount; it mirrors DischargeMerchandise.
        /// </summary>
        public async Task ChargeMerchandise(string codprod, decimal quantity, string codUbicT, DateTime dateI, short itIsUnity)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            using (var transaction = dbContext.Database.BeginTransaction())
            {
                try
                {
                    var codProdParam = new SqlParameter("@CodProd", codprod);
                    var codUbicTParam = new SqlParameter("@CodUbicT", codUbicT);
                    var amountTParam = new SqlParameter("@AmountT", quantity);
                    var useUnitsParam = new SqlParameter("@UseUnitsParam", itIsUnity);
                    var dateIParam = new SqlParameter("@DateI", dateI);

                    var queryT = @"EXEC TR_ADM_UPDATE_EXISTENCIAS '00000', @CodProd, @CodUbicT, @AmountT, @UseUnitsParam, @DateI";

                    await dbContext.Database.ExecuteSqlRawAsync(queryT, codProdParam, codUbicTParam, amountTParam, useUnitsParam, dateIParam);

                    await dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw ex;
                }
            }
        }

        public decimal GetCurrentExistanceByBranchs(string codProd, int branchID)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    // The column is aliased Value because EF Core maps a single-column SqlQueryRaw
                    // result to a column of that name. GROUP BY leaves no row when nothing
                    // matches, so FirstOrDefault then returns 0. For example, depots holding 10
                    // with 2 committed and 5 with 0 committed give 13.
                    var query = @"SELECT SUM(SE.Existen - SE.CantCom) AS Value
                                 FROM SAEXIS SE
                                 LEFT JOIN SADEPO_01 DE01 ON DE01.CodUbic = SE.CodUbic
                                 WHERE ISNULL(DE01.Sucursal, 0) = @p0
                                 AND CodProd = @p1
                                 GROUP BY SE.CodProd, ISNULL(DE01.Sucursal, 0)";

                    return dbContext.Database.SqlQueryRaw<decimal>(query, branchID, codProd).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Reserves a quantity of a product in a depot by adding it both to SAPROD.Pedido and to
        /// the SAEXIS CantCom for that product and depot; a negative quantity lowers both.
        /// </summary>
        public async Task ModifyCommittedAmount(string codprod, decimal quantity, string codUbic)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            using (var transaction = dbContext.Database.BeginTransaction())
            {
                try
                {
                    var existingProduct = await dbContext.SAPROD
                                                            .FirstOrDefaultAsync(e => e.CodProd == codprod);
                    existingProduct.Pedido += quantity;
                    dbContext.SAPROD.Update(existingProduct);
                    // This first save runs inside the transaction, so a later failure also undoes
                    // the Pedido change.
                    await dbContext.SaveChangesAsync();

                    var existingRecord = await dbContext.SAEXIS.FirstOrDefaultAsync(e => e.CodProd == codprod && e.CodUbic == codUbic);

                    if (existingRecord != null)
                    {
                        existingRecord.CantCom += quantity;
                        dbContext.SAEXIS.Update(existingRecord);
                    }
                    else
                    {
                        // When this product and depot have no stock row yet, one is created that
                        // holds only the committed quantity, with every stock column starting at
                        // 0.
                        var newRecord = new Entities.SAINTEntities.SAEXISEntity()
                        {
                            CantCom = quantity,
                            CantPed = 0,
                            CodProd = codprod,
                            CodSucu = "00000",
                            CodUbic = codUbic,
                            Existen = 0,
                            ExUnidad = 0,
                            PuestoI = "",
                            UnidCom = 0,
                            UnidPed = 0,
                        };
                        await dbContext.SAEXIS.AddAsync(newRecord);
                    }

                    await dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Lists the branch's depots that hold a positive Existen of the product, each with its
        /// depot description, which is null when the depot is absent from SADEPO. The list is
        /// sorted in memory by TotalExistence, highest first. Errors come back as a null list,
        /// false and the exception message.
        /// </summary>
        public async Task<(ICollection<SearchWarehouseDto> Data, bool Success, string ErrorMessage)> GetAllWarehousesInformationByCodProdAndBranchID(string codProd, int branchID)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    var sqlQuery = @"
                                SELECT * FROM (
                                SELECT SE.CodProd, SE.CodUbic, SE.Existen, SE.CantCom, SD.Descrip AS Descrip FROM SAEXIS SE
                                LEFT JOIN SADEPO SD
                                    ON SE.CodUbic = SD.CodUbic
                                LEFT JOIN SADEPO_01 SD01
                                    ON SE.CodUbic = SD01.CodUbic
                                WHERE ISNULL(SD01.Sucursal, 0) = @p0
                                AND SE.Existen > 0
                                AND SE.CodProd = @p1) V";

                    var list = await dbContext.Database.SqlQueryRaw<SearchWarehouseDto>(sqlQuery, branchID, codProd).ToListAsync();

                    return (Data: list.OrderByDescending(e => e.TotalExistence).ToList(),
                            Success: true,
                            ErrorMessage: "");
                }
                catch (Exception ex)
                {
                    return (null, false, ex.Message);
                }
            }
        }

        public async Task<decimal> GetCurrentExistenceByBranchID(string codProd, int branchID)
        {
            using (var scope = _scope.BeginLifetimeScope())
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    // Unlike GetCurrentExistanceByBranchs, this query sums without GROUP BY, and
                    // the method turns any exception into 0.
                    var sqlQuery = @"
                                SELECT * FROM (
                                SELECT SUM(Existen-CantCom) AS Value FROM SAEXIS SE
                                LEFT JOIN SADEPO SD
                                    ON SE.CodUbic = SD.CodUbic
                                LEFT JOIN SADEPO_01 SD01
                                    ON SE.CodUbic = SD01.CodUbic
                                WHERE ISNULL(SD01.Sucursal, 0) = @p0
                                AND SE.CodProd = @p1) V";

                    return await dbContext.Database.SqlQueryRaw<decimal>(sqlQuery, branchID, codProd).FirstOrDefaultAsync();
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

    }
}
