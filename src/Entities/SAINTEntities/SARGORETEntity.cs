/*
 * SARGORET row giving a Desde-to-Hasta decimal band under a CodTaxs, with a Monto.
 */
namespace Entities.SAINTEntities
{
    public class SARGORETEntity
    {
        public string CodTaxs { get; set; } = null!;
        public decimal Desde { get; set; }
        public decimal Hasta { get; set; }
        public decimal Monto { get; set; }
    }
}
