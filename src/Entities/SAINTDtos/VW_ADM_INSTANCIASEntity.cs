/*
 * Keyless row of the VW_ADM_INSTANCIAS view; EF reads it but never saves it.
 */
namespace Entities.SAINTDtos
{
    public class VW_ADM_INSTANCIASEntity
    {
        public int CodInst { get; set; }
        public string? ORDERBYFIELD { get; set; }
    }
}
