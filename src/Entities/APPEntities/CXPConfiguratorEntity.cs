namespace Entities.APPEntities
{
    public class CXPConfiguratorEntity
    {
        /// <summary>
        /// Surrogate identity key: the table holds a single settings row that the code reads with
        /// FirstOrDefault, so no code column identifies it.
        /// </summary>
        public int ID { get; set; }
        public short RegisterInBank { get; set; }
        public string? CodCta { get; set; }
        public short TakeAccountInTransaction { get; set; }
    }
}
