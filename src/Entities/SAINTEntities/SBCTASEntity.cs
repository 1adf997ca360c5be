/*
 * SBCTAS row with a CodCta, an optional Descripcion, and short CtaMov and EsBanco values.
 */
namespace Entities.SAINTEntities
{
    public class SBCTASEntity
    {
        public string CodCta { get; set; } = string.Empty;
        public string? Descripcion { get; set; }
        public short CtaMov { get; set; }
        public short EsBanco { get; set; }
    }
}
