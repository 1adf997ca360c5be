/*
 * SAIPACOM rows sit under a SACOMP purchase with the same TipoCom, NumeroD and CodProv. In the
 * tests, reversing an IVA withholding removes the TipoPag 7 row and reversing an ISLR one removes
 * the TipoPag 8 row; TipoPag 1 rows are kept.
 */
namespace Entities.SAINTEntities
{
    public class SAIPACOMEntity
    {
        public string TipoCom { get; set; } = null!;
        public string NumeroD { get; set; } = null!;
        public string CodProv { get; set; } = null!;
        public string? CodTarj { get; set; }
        public string? Descrip { get; set; }
        public string? Refere { get; set; }
        public short TipoPag { get; set; }
        public decimal Monto { get; set; }
        public decimal MontoMEx { get; set; }
        public decimal Factor { get; set; }
    }
}
