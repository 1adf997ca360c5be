namespace Entities.APPEntities
{
    public class DispatchEntity
    {
        public string? CodClie { get; set; }
        public string? DescripClie { get; set; }
        public int ID { get; set; }
        public ICollection<DispatchItemsEntity> Items { get; set; }
        public string? NumeroD { get; set; }
        public DateTime FechaE { get; set; }
        public string? State { get; set; }
    }
}
