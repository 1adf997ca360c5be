/*
 * SACONF row holding a decimal Factor, two short values (EsMoneda and ObliOper) and an optional
 * MesCurso text.
 */
namespace Entities.SAINTEntities
{
    public class SACONFEntity
    {
        public decimal Factor { get; set; }
        public short EsMoneda { get; set; }
        public short ObliOper { get; set; }
        public string? MesCurso { get; set; }
    }
}
