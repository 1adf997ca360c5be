namespace Entities.SAINTEntities
{
    public class SACODBAREntity
    {
        public string? CodAlte { get; set; }
        public string? CodProd { get; set; }
    }
}
