namespace Entities.APPEntities
{
    public class DispatchItemsEntity
    {
        public string? CodUbic { get; set; }
        public string? ToDispatch { get; set; }
        public decimal Dispatched { get; set; }
        public decimal Invoiced { get; set; }
    }
}
