/*
 * Keyless row of the VW_ADM_LIBROIVACOMPRAS view, read but never saved by EF.
 */
namespace Entities.SAINTDtos
{
    public class VW_ADM_LIBROIVACOMPRASEntity
    {
        public string? NRORETENCION { get; set; }
    }
}
