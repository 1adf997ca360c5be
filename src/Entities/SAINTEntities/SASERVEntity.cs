namespace Entities.SAINTEntities
{
    public class SASERVEntity
    {
        public short Activo { get; set; }
        public string? CodServ { get; set; }
        public string? Descrip { get; set; }
        public string? Descrip2 { get; set; }
        public string? Descrip3 { get; set; }
        public short EsVenta { get; set; }
    }
}
