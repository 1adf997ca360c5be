/*
 * Stored as the numbers 0, 1 and 2, so reordering changes the meaning of stored rows.
 */
namespace Entities.APPEntities
{
    public enum DispatchStatus
    {
        PENDIENTE,
        COMPLETO,
        ANULADO
    }
}
