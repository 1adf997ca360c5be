/*
 * A named report text; the database generates ID on insert.
 */
namespace Entities.APPEntities
{
    public class ReportEntity
    {
        public int ID { get; set; }
        public string? Name { get; set; }
        public string? Report { get; set; }
    }
}
