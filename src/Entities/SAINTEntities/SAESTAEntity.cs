/*
 * SAESTA row. CodEsta uses null! only to quiet the nullable warning, so it stays null until it is
 * set.
 */
namespace Entities.SAINTEntities
{
    public class SAESTAEntity
    {
        public string CodEsta { get; set; } = null!;
        public string? Descrip { get; set; }
    }
}
