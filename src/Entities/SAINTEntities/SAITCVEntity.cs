namespace Entities.SAINTEntities
{
    public class SAITCVEntity
    {
    }
}
