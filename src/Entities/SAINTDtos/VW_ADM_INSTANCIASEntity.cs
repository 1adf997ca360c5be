namespace Entities.SAINTDtos
{
    public class VW_ADM_INSTANCIASEntity
    {
        public string? CodInst { get; set; }
    }
}
