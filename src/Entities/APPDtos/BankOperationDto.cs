namespace Entities.AppDtos
{
    public class BankOperationDto
    {
        public decimal Amount { get; set; }
        public short AmountSign { get; set; }
        public string? CodCta { get; set; }
        public string? DescripCta { get; set; }
        public short IsBank { get; set; }
    }
}
