/*
 * SATARJ row with a required CodTarj, an optional Descrip and a short TipoIns code.
 */
namespace Entities.SAINTEntities
{
    public class SATARJEntity
    {
        public string CodTarj { get; set; } = null!;
        public string? Descrip { get; set; }
        public short TipoIns { get; set; }
    }
}
