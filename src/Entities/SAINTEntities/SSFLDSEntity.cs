/*
 * SSFLDS row with required CodNivl and Tabla texts and the int values NCampo, Activo and Editable;
 * Activo is an int here, not a short as on most entities.
 */
namespace Entities.SAINTEntities
{
    public class SSFLDSEntity
    {
        public string CodNivl { get; set; } = null!;
        public string Tabla { get; set; } = null!;
        public int NCampo { get; set; }
        public int Activo { get; set; }
        public int Editable { get; set; }
    }
}
