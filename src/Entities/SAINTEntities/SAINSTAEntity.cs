namespace Entities.SAINTEntities
{
    public class SAINSTAEntity
    {
        public int CodInst { get; set; }
    }
}
