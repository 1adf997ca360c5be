namespace Entities.SAINTEntities
{
    public class SAIPACOMEntity
    {
        public string? CodProv { get; set; }
        public string? NumeroD { get; set; }
        public string? TipoCom { get; set; }
        public short TipoPag { get; set; }
        public decimal Monto { get; set; }
    }
}
