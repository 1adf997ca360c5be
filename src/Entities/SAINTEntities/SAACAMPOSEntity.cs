namespace Entities.SAINTEntities
{
    public class SAACAMPOSEntity
    {
        public string? CodTbl { get; set; }
        public int NumGrp { get; set; }
    }
}
