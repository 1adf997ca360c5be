/*
 * SASERI row placing one NroSerial of a CodProd at a CodUbic, with an optional CodSucu.
 */
namespace Entities.SAINTEntities
{
    public class SASERIEntity
    {
        public string? CodSucu { get; set; }
        public string CodProd { get; set; } = string.Empty;
        public string NroSerial { get; set; } = string.Empty;
        public string CodUbic { get; set; } = string.Empty;
    }
}
