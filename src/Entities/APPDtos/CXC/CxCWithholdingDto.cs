/*
 * One entry of CxCPayDetailedDto.Withholdings, with codes, a description and the BaseImponible and
 * Retencion amounts.
 */
namespace Entities.APPDtos.CXC
{
    public class CxCWithholdingDto
    {
        public string? Codigo { get; set; }
        public string? Descripcion { get; set; }
        public string? CodOper { get; set; }
        public decimal BaseImponible { get; set; }
        public decimal Retencion { get; set; }
    }
}
