/*
 * Contract listing every barcode of a product code.
 */
namespace Repository.SACODBARRepository
{
    public interface ISACODBARRepository
    {
        ICollection<string> SearchAllCodBarsByCodProd(string codprod);
    }
}
