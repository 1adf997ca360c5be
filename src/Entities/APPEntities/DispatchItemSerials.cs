namespace Entities.APPEntities
{
    public class DispatchItemSerials
    {
    }
}
