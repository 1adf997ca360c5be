/*
 * Contract for taxes, filtered by whether they apply to sales or purchases, and for withholding
 * percentages.
 */
using Entities.SAINTEntities;

namespace Repository.SATAXESRepository
{
    public interface ISATAXESRepository
    {
        /// <summary>
        /// esTaxVta and esTaxCompra are short values used to select sales or purchase taxes.
        /// </summary>
        Task<(ICollection<SATAXESEntity> satataxesCollection, bool success, string message)> GetAllWithFilter(string filter, short esTaxVta, short esTaxCompra);
        Task<(SATAXESEntity satataxesEntity, bool success, string message)> GetByCodTaxs(string codTax, short esTaxVta, short esTaxCompra);
        /// <summary>
        /// Computes the withholding percentage for a tax code and taxable base.
        /// </summary>
        Task<(decimal porcentaje, bool success, string message)> GetWithholdingPercentage(string codTax, decimal taxBase);
    }
}
