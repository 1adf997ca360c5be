/*
 * SAVEND row with a required CodVend and an optional Descrip.
 */
namespace Entities.SAINTEntities
{
    public class SAVENDEntity
    {
        public string CodVend { get; set; } = null!;
        public string? Descrip { get; set; }
    }
}
