/*
 * Entity type with no properties, so an instance holds no values.
 */
namespace Entities.SAINTEntities
{
    public class SAINSTAEntity
    {
    }
}
