/*
 * SSPARD row: a CodParm with int Modulo, Parametro and NoData; it is SSPARM's shape plus NoData.
 */
namespace Entities.SAINTEntities
{
    public class SSPARDEntity
    {
        public string CodParm { get; set; } = null!;
        public int Modulo { get; set; }
        public int Parametro { get; set; }
        public int NoData { get; set; }
    }
}
