namespace Entities.SAINTEntities
{
    public class SAITEMFACEntity
    {
        public string? NumeroD { get; set; }
        public string? TipoFac { get; set; }
        public int CodSucu { get; set; }
    }
}
