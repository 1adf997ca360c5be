namespace Entities.SAINTEntities
{
    public class SASERIEntity
    {
        public string? CodProd { get; set; }
        public int CodSucu { get; set; }
        public string? CodUbic { get; set; }
        public string? NroSerial { get; set; }
    }
}
