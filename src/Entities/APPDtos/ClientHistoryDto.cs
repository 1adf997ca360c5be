namespace Entities.APPDtos
{
    /// <summary>
    /// One receivable document of a client's history.
    /// </summary>
    public class ClientHistoryDto
    {
        public DateTime FechaE { get; set; }
        public string? TipoCXC { get; set; }
        public string? NumeroD { get; set; }
        public string? Document { get; set; }
        public decimal Monto { get; set; }
        public decimal Saldo { get; set; }
    }
}
