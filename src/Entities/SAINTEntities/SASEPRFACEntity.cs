namespace Entities.SAINTEntities
{
    public class SASEPRFACEntity
    {
        public string? NumeroD { get; set; }
        public string? TipoFac { get; set; }
        public int CodSucu { get; set; }
    }
}
