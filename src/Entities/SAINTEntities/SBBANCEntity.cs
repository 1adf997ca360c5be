/*
 * SBBANC row with a CodBanc, an optional Descripcion and a decimal SaldoAct.
 */
namespace Entities.SAINTEntities
{
    public class SBBANCEntity
    {
        public string CodBanc { get; set; } = string.Empty;
        public string? Descripcion { get; set; }
        public decimal SaldoAct { get; set; }
    }
}
