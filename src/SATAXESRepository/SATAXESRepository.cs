/*
 * Looks up active withholding taxes in SATAXES and the withholding rate for a taxable base in
 * SARGORET. Each method resolves its own ApplicationDbContext in a child lifetime scope. Each
 * returns a tuple with a success flag and, on failure, a message taken from the inner exception
 * when there is one, otherwise from the exception itself. A missing row comes back as null with
 * success true, except in GetWithholdingPercentage.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SATAXESRepository
{
    /// <summary>
    /// Repository class to SATAXES repository, with these declared methods
    /// </summary>
    public class SATAXESRepository : ISATAXESRepository
    {
        private readonly ILifetimeScope _scope;

        public SATAXESRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        /// <summary>
        /// Gets all taxes with sale type and is withhold
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public async Task<(ICollection<SATAXESEntity> satataxesCollection, bool success, string message)> GetAllWithFilter(string filter, short esTaxVta, short esTaxCompra)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // A sale or purchase flag of 1 always passes, and passing 0 also admits rows whose
                // flag is 0. For example, esTaxVta 0 with esTaxCompra 1 gives taxes whose sale
                // flag is 0 or 1 but whose purchase flag is 1. Results are neither ordered nor
                // paged.
                List<SATAXESEntity> satataxesCollection = await dbContext.SATAXES.Where(e => (string.IsNullOrEmpty(filter) || ((e.CodTaxs.ToLower().Contains(filter.ToLower())) || (e.Descrip.ToLower().Contains(filter.ToLower())))) && (e.EsTaxVenta == 1 || e.EsTaxVenta == esTaxVta) && (e.EsTaxCompra == 1 || e.EsTaxCompra == esTaxCompra) && e.EsReten == 1 && e.Activo == 1).ToListAsync();

                return (satataxesCollection, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Return an entity geted by codTax
        /// </summary>
        /// <param name="codTax"></param>
        /// <returns></returns>
        public async Task<(SATAXESEntity satataxesEntity, bool success, string message)> GetByCodTaxs(string codTax, short esTaxVta, short esTaxCompra)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // Unlike GetAllWithFilter, both flags here must equal the arguments exactly.
                SATAXESEntity satataxesEntity = await dbContext.SATAXES.Where(e => e.CodTaxs == codTax && e.EsTaxVenta == esTaxVta && e.EsTaxCompra == esTaxCompra && e.EsReten == 1 && e.Activo == 1).FirstOrDefaultAsync();

                return (satataxesEntity, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }

        public async Task<(decimal porcentaje, bool success, string message)> GetWithholdingPercentage(string codTax, decimal taxBase)
        {
            using var scope = _scope.BeginLifetimeScope();

            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // Bracket bounds are inclusive at both ends: a base of 1000 matches a row with
                // Desde 500 and Hasta 1000.
                SARGORETEntity sargoretEntity = await dbContext.SARGORET.FirstOrDefaultAsync(e => e.CodTaxs == codTax && taxBase >= e.Desde && taxBase <= e.Hasta);

                // A missing bracket is reported as a failure with rate 0, so callers must check
                // success rather than rely on the rate.
                if (sargoretEntity == null)
                {
                    return (0m, false, "No se encontró la retención para el rango de base imponible proporcionado.");
                }

                // The matching bracket's Monto is what is returned as the percentage.
                return (sargoretEntity.Monto, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (0m, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
    }
}
