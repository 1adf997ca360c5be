namespace Entities.SAINTEntities
{
    /// <summary>
    /// A line of a covenant (SACONV.Items). The code reads no column of it; CodConv (the foreign
    /// key to SACONV) and CodItem are what identify a line.
    /// </summary>
    public class SAITCVEntity
    {
        public string CodConv { get; set; } = string.Empty;
        public string CodItem { get; set; } = string.Empty;
    }
}
