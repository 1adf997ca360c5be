namespace Entities.SAINTEntities
{
    public class SAEXISEntity
    {
        public decimal CantCom { get; set; }
        public decimal CantPed { get; set; }
        public string? CodProd { get; set; }
        public int CodSucu { get; set; }
        public string? CodUbic { get; set; }
        public decimal ExUnidad { get; set; }
        public decimal Existen { get; set; }
        public short PuestoI { get; set; }
        public decimal UnidCom { get; set; }
        public decimal UnidPed { get; set; }
    }
}
