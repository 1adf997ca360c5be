/*
 * SACONV header whose Items holds its SAITCV lines, which carry the same CodConv; Items starts as
 * an empty list rather than null.
 */
namespace Entities.SAINTEntities
{
    public class SACONVEntity
    {
        public string CodConv { get; set; } = string.Empty;
        public short Activo { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaV { get; set; }
        public ICollection<SAITCVEntity> Items { get; set; } = new List<SAITCVEntity>();
    }
}
