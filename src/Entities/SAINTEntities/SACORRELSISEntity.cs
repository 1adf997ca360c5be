namespace Entities.SAINTEntities
{
    public class SACORRELSISEntity
    {
        public string? FieldName { get; set; }
        public string? LenCorrel { get; set; }
        public string? Prefijo { get; set; }
        public string? ValueInt { get; set; }
    }
}
