/*
 * AppID is written as the caller sets it and is never generated by the database.
 */
namespace Entities.APPEntities
{
    public class LicenseEntity
    {
        public int AppID { get; set; }
        public string? Token { get; set; }
    }
}
