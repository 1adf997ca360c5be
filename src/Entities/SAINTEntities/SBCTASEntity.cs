namespace Entities.SAINTEntities
{
    public class SBCTASEntity
    {
        public string? CodCta { get; set; }
        public short CtaMov { get; set; }
        public string? Descripcion { get; set; }
        public short EsBanco { get; set; }
    }
}
