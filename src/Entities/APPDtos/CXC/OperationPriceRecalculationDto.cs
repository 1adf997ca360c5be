/*
 * Input for one recalculation: an amount, the client, station, user and seller codes, and an
 * exchange rate.
 */
namespace Entities.APPDtos.CXC
{
    public class OperationPriceRecalculationDto
    {
        public decimal Amount { get; set; }
        public string? CodClie { get; set; }
        public string? CodEsta { get; set; }
        public string? CodUsua { get; set; }
        public string? CodVend { get; set; }
        public decimal ExchangeRate { get; set; }
    }
}
