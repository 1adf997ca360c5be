/*
 * Contract for products: paged active list, lookup by code or description, committed amount and
 * prices.
 */
using Entities.SAINTEntities;

namespace Repository.SAPRODRepostiroy
{
    public interface ISAPRODRepository
    {
        Task<(ICollection<SAPRODEntity> allActiveProducts, int productsCount)> GetAllActiveProducts(int skip, string filter);
        ICollection<SAPRODEntity> FindByCodProd(string codProd);
        ICollection<SAPRODEntity> FindByDescrip(string descrip);
        Task SumCommittedAmmount(string codProd, decimal ammount);
        /// <summary>
        /// Returns three prices for the product as an unnamed tuple.
        /// </summary>
        Task<(decimal, decimal, decimal)> GetPricesOfProductByCodProd(string codProd);
    }
}
