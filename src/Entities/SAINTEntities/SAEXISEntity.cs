/*
 * SAEXIS row tying a CodProd to a CodUbic, with optional CodSucu and PuestoI texts and three pairs
 * of decimal quantities: Existen/ExUnidad, CantPed/UnidPed and CantCom/UnidCom.
 */
namespace Entities.SAINTEntities
{
    public class SAEXISEntity
    {
        public string? CodSucu { get; set; }
        public string CodProd { get; set; } = string.Empty;
        public string CodUbic { get; set; } = string.Empty;
        public string? PuestoI { get; set; }
        public decimal Existen { get; set; }
        public decimal ExUnidad { get; set; }
        public decimal CantPed { get; set; }
        public decimal UnidPed { get; set; }
        public decimal CantCom { get; set; }
        public decimal UnidCom { get; set; }
    }
}
