/*
 * One counter row per FieldName. In the tests, Prefijo F, ValueInt 42 and LenCorrel 6 read back as
 * F000042.
 */
namespace Entities.SAINTEntities
{
    public class SACORRELSISEntity
    {
        public string FieldName { get; set; } = string.Empty;
        public string? Prefijo { get; set; }
        public int ValueInt { get; set; }
        public int LenCorrel { get; set; }
    }
}
