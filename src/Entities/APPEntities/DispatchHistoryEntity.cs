/*
 * A flat history row: copies of dispatch, client and item fields, one Serial, the quantity
 * Dispatched, its Date and the user and station codes. The model gives it only its ID key and no
 * relation, so its rows don't depend on the dispatch tables.
 */
namespace Entities.APPEntities
{
    public class DispatchHistoryEntity
    {
        public int ID { get; set; }
        public string? NumeroD { get; set; }
        public string? CodClie { get; set; }
        public string? DescripClie { get; set; }
        public string? CodItem { get; set; }
        public string? CodUbic { get; set; }
        public string? Descrip1 { get; set; }
        public string? Descrip2 { get; set; }
        public string? Descrip3 { get; set; }
        public string? Marca { get; set; }
        public string? Refere { get; set; }
        public string? NroLote { get; set; }
        public string? Serial { get; set; }
        public short ExDecimal { get; set; }
        public decimal Dispatched { get; set; }
        public DateTime Date { get; set; }
        public string? CodUsua { get; set; }
        public string? CodEsta { get; set; }
    }
}
