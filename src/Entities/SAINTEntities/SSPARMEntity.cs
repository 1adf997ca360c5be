/*
 * SSPARM row with a required CodParm and int Modulo and Parametro values.
 */
namespace Entities.SAINTEntities
{
    public class SSPARMEntity
    {
        public string CodParm { get; set; } = null!;
        public int Modulo { get; set; }
        public int Parametro { get; set; }
    }
}
