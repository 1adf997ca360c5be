namespace Entities.SAINTEntities
{
    public class SACLIEEntity
    {
        public string? CodClie { get; set; }
        public string? Descrip { get; set; }
        public string? ID3 { get; set; }
        public string? PagosA { get; set; }
        public string? Represent { get; set; }
        public decimal Saldo { get; set; }
    }
}
