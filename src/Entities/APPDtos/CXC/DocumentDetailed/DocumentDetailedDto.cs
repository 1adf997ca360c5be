/*
 * Holds a document's full view: identity and control numbers, DescripProveedor and
 * RepresentateProveedor, ten notes, three dates, operator, Factor and totals, plus its item lines
 * and payment instruments as DocumentDetailedItemDto and DocumentDetailedPaymentInstrumentDto
 * lists.
 */
namespace Entities.APPDtos.CXC.DocumentDetailed
{
    public class DocumentDetailedDto
    {
        public int NroUnico { get; set; }
        public string? TipoDoc { get; set; }
        public string? NroCtrol { get; set; }
        public string? NumeroD { get; set; }
        public string? Detalle { get; set; }
        public string? ID3 { get; set; }
        public string? DescripProveedor { get; set; }
        public string? RepresentateProveedor { get; set; }
        public string? Nota1 { get; set; }
        public string? Nota2 { get; set; }
        public string? Nota3 { get; set; }
        public string? Nota4 { get; set; }
        public string? Nota5 { get; set; }
        public string? Nota6 { get; set; }
        public string? Nota7 { get; set; }
        public string? Nota8 { get; set; }
        public string? Nota9 { get; set; }
        public string? Nota10 { get; set; }
        /// <summary>
        /// Posteo, Emision and Vence are non-nullable, unlike the dates of SACOMPEntity, so an
        /// unset one reads DateTime.MinValue.
        /// </summary>
        public DateTime Posteo { get; set; }
        public DateTime Emision { get; set; }
        public DateTime Vence { get; set; }
        public string? CodOper { get; set; }
        public decimal Factor { get; set; }
        public decimal Subtotal { get; set; }
        public decimal PrimerDescto { get; set; }
        public decimal SegundoDescto { get; set; }
        public decimal Fletes { get; set; }
        public decimal TExento { get; set; }
        public decimal TGravable { get; set; }
        public decimal MtoTax { get; set; }
        /// <summary>
        /// Both lists start empty, so a document with no lines or no instruments yields empty lists
        /// rather than null.
        /// </summary>
        public List<DocumentDetailedItemDto> Items { get; set; } = new List<DocumentDetailedItemDto>();
        public List<DocumentDetailedPaymentInstrumentDto> PaymentInstruments { get; set; } = new List<DocumentDetailedPaymentInstrumentDto>();
    }
}
