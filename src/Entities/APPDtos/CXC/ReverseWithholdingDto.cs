namespace Entities.APPDtos.CXC
{
    public class ReverseWithholdingDto
    {
        public decimal Monto { get; set; }
        public int NroRegi { get; set; }
    }
}
