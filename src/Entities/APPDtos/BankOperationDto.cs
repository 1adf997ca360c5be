namespace Entities.AppDtos
{
    public class BankOperationDto
    {
        public string? CodCta { get; set; }
        public string? DescripCta { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// 1 or -1: the direction in which Amount counts.
        /// </summary>
        public int AmountSign { get; set; }
        public short IsBank { get; set; }
    }
}
