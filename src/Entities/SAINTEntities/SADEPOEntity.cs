namespace Entities.SAINTEntities
{
    public class SADEPOEntity
    {
        public short Activo { get; set; }
        public string? CodUbic { get; set; }
        public string? Descrip { get; set; }
    }
}
