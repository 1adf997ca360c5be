/*
 * SAOPER row with a required CodOper and optional Descrip and Rango texts.
 */
namespace Entities.SAINTEntities
{
    public class SAOPEREntity
    {
        public string CodOper { get; set; } = null!;
        public string? Descrip { get; set; }
        public string? Rango { get; set; }
    }
}
