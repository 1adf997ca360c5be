using Entities.SAINTEntities;

namespace Repository.SATAXESRepository
{
    /// <summary>
    /// Taxes.
    /// </summary>
    public interface ISATAXESRepository
    {
        /// <summary>
        /// esTaxVta and esTaxCompra select sales taxes, purchase taxes, or both.
        /// </summary>
        Task<(ICollection<SATAXESEntity>, bool, string)> GetAllWithFilter(string filter, short esTaxVta, short esTaxCompra);
        Task<(SATAXESEntity, bool, string)> GetByCodTaxs(string codTax, short esTaxVta, short esTaxCompra);
        /// <summary>
        /// The withholding percentage depends on the tax base as well as the tax code.
        /// </summary>
        Task<(decimal, bool, string)> GetWithholdingPercentage(string codTax, decimal taxBase);
    }
}
