namespace Entities.SAINTEntities
{
    public class SSPARDEntity
    {
        public string? CodParm { get; set; }
        public int Modulo { get; set; }
        public short NoData { get; set; }
        public int Parametro { get; set; }
    }
}
