/*
 * SBCONF row holding three int values: NOpe1, NOpe4 and NOpe5.
 */
namespace Entities.SAINTEntities
{
    public class SBCONFEntity
    {
        public int NOpe1 { get; set; }
        public int NOpe4 { get; set; }
        public int NOpe5 { get; set; }
    }
}
