namespace Entities.SAINTEntities
{
    public class SACONFEntity
    {
        public short EsMoneda { get; set; }
        public decimal Factor { get; set; }
        public int MesCurso { get; set; }
        public short ObliOper { get; set; }
    }
}
