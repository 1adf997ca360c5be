using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.APPEntities
{
    public class DispatchItemsEntity
    {
        public int ID { get; set; }
        public string? CodItem { get; set; }
        public string? CodUbic { get; set; }
        public string? Descrip1 { get; set; }
        public string? Descrip2 { get; set; }
        public string? Descrip3 { get; set; }
        public string? Marca { get; set; }
        public string? Refere { get; set; }
        public string? NroLote { get; set; }
        public short ExDecimal { get; set; }
        public decimal Invoiced { get; set; }
        public decimal Dispatched { get; set; }
        /// <summary>
        /// The quantity the caller marks for dispatch (negative while a dispatch is reversed);
        /// only carried into the history, not stored with the item.
        /// </summary>
        [NotMapped]
        public decimal ToDispatch { get; set; }
        public ICollection<DispatchItemSerials> Serials { get; set; } = new List<DispatchItemSerials>();
    }
}
