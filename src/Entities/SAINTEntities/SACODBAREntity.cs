/*
 * Keyed by CodAlte; CodProd is a plain column with no relation.
 */
namespace Entities.SAINTEntities
{
    public class SACODBAREntity
    {
        public string CodAlte { get; set; } = string.Empty;
        public string? CodProd { get; set; }
    }
}
