/*
 * Pairs a NroRegi row number with an amount, Monto.
 */
namespace Entities.APPDtos.CXC
{
    public class ReverseWithholdingDto
    {
        public int NroRegi { get; set; }
        public decimal Monto { get; set; }
    }
}
