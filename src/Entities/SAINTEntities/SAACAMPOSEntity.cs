/*
 * Host table row keyed by CodTbl then NumGrp, the order Find expects. Migrations leave the table
 * out, and CodTbl stays null until it is set.
 */
namespace Entities.SAINTEntities
{
    public class SAACAMPOSEntity
    {
        public string CodTbl { get; set; } = null!;
        public int NumGrp { get; set; }
        public string? NombCpo { get; set; }
        public string? AliasCpo { get; set; }
        public int TipoCpo { get; set; }
        public int Longitud { get; set; }
        public short Requerido { get; set; }
        public short CBusqueda { get; set; }
        public string? Value { get; set; }
    }
}
