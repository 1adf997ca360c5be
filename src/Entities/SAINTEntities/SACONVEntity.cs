namespace Entities.SAINTEntities
{
    public class SACONVEntity
    {
        public ICollection<SAITCVEntity> Items { get; set; }
        public short Activo { get; set; }
        public string? CodConv { get; set; }
        public DateTime FechaE { get; set; }
        public DateTime FechaV { get; set; }
    }
}
