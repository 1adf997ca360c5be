namespace Entities.APPEntities
{
    public class CXPConfiguratorEntity
    {
        public string? CodCta { get; set; }
        public short RegisterInBank { get; set; }
        public short TakeAccountInTransaction { get; set; }
    }
}
