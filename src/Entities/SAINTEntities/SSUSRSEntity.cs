/*
 * SSUSRS row with a required CodUsua and three optional texts, SData1 to SData3.
 */
namespace Entities.SAINTEntities
{
    public class SSUSRSEntity
    {
        public string CodUsua { get; set; } = null!;
        public string? SData1 { get; set; }
        public string? SData2 { get; set; }
        public string? SData3 { get; set; }
    }
}
