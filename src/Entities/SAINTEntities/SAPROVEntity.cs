/*
 * In the tests, reversing a withholding adds its amount back to Saldo, a payment lowers Saldo and
 * PagosA, and UpdateInvoice rewrites Represent.
 */
namespace Entities.SAINTEntities
{
    public class SAPROVEntity
    {
        public string CodProv { get; set; } = null!;
        public string? Descrip { get; set; }
        public string? ID3 { get; set; }
        public string? Represent { get; set; }
        public decimal Saldo { get; set; }
        public decimal PagosA { get; set; }
    }
}
