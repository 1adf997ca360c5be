/*
 * One withholding record: its number, the document number, a date, and the taxable base, tax and
 * withheld amounts; an unset date reads DateTime.MinValue.
 */
namespace Entities.APPDtos.CXC
{
    public class WithholdingDto
    {
        public int ID { get; set; }
        public string? WithholdingNumber { get; set; }
        public string? DocumentNumber { get; set; }
        public DateTime WithholdingDate { get; set; }
        public decimal TaxableBase { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal WithholdingAmount { get; set; }
    }
}
