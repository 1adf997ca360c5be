namespace Entities.SAINTEntities
{
    public class SSFLDSEntity
    {
        public int CodNivl { get; set; }
        public string? Tabla { get; set; }
    }
}
