/*
 * A dispatch header whose items link back to it through the shadow DispatchID key; State holds a
 * DispatchStatus as a short.
 */
namespace Entities.APPEntities
{
    public class DispatchEntity
    {
        public int ID { get; set; }
        public string? NumeroD { get; set; }
        public DateTime FechaE { get; set; }
        public string? CodClie { get; set; }
        public string? DescripClie { get; set; }
        /// <summary>
        /// A DispatchStatus value stored as a number.
        /// </summary>
        public short State { get; set; }
        /// <summary>
        /// Items added to this collection get their DispatchID when saved.
        /// </summary>
        public ICollection<DispatchItemsEntity> Items { get; set; } = new List<DispatchItemsEntity>();
    }
}
