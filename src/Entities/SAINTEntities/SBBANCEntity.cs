namespace Entities.SAINTEntities
{
    public class SBBANCEntity
    {
        public string? CodBanc { get; set; }
        public string? Descripcion { get; set; }
        public decimal SaldoAct { get; set; }
    }
}
