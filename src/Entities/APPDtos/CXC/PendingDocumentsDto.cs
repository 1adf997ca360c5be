/*
 * A pending document with original and current balances, each also in MEx form; Vence and Dias are
 * both nullable, so a row may carry neither.
 */
namespace Entities.APPDtos.CXC
{
    public class PendingDocumentsDto
    {
        public int NroUnico { get; set; }
        public string? Numero { get; set; }
        public string? Documento { get; set; }
        public DateTime? Vence { get; set; }
        public int? Dias { get; set; }
        public decimal SaldoOrg { get; set; }
        public decimal SaldoOrgMEx { get; set; }
        public decimal Saldo { get; set; }
        public decimal SaldoMEx { get; set; }
    }
}
