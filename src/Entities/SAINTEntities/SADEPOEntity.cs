/*
 * SADEPO row made of a CodUbic code, an optional Descrip and a short Activo value.
 */
namespace Entities.SAINTEntities
{
    public class SADEPOEntity
    {
        public string CodUbic { get; set; } = string.Empty;
        public string? Descrip { get; set; }
        public short Activo { get; set; }
    }
}
