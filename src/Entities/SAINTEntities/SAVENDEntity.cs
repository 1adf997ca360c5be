namespace Entities.SAINTEntities
{
    public class SAVENDEntity
    {
        public string? CodVend { get; set; }
        public string? Descrip { get; set; }
    }
}
