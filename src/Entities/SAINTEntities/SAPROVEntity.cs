namespace Entities.SAINTEntities
{
    public class SAPROVEntity
    {
        public string? CodProv { get; set; }
        public string? Descrip { get; set; }
        public string? ID3 { get; set; }
        public decimal Saldo { get; set; }
        public string? PagosA { get; set; }
        public string? Represent { get; set; }
    }
}
