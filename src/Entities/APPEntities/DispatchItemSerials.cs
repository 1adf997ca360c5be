/*
 * One serial of a dispatch item, joined to it by the shadow DispatchItemID key.
 */
namespace Entities.APPEntities
{
    public class DispatchItemSerials
    {
        public int ID { get; set; }
        public string? Serial { get; set; }
        public short Dispatched { get; set; }
    }
}
