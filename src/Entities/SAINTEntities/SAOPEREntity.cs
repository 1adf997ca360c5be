namespace Entities.SAINTEntities
{
    public class SAOPEREntity
    {
        public string? CodOper { get; set; }
        public string? Descrip { get; set; }
        public int Rango { get; set; }
    }
}
