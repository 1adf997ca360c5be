namespace Entities.SAINTEntities
{
    public class SAESTAEntity
    {
        public string? Descrip { get; set; }
        public string? CodEsta { get; set; }
    }
}
