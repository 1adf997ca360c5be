/*
 * Contract for report records: find by name or id, list all, add, update and delete. Each call
 * returns a success flag and message.
 */
using Entities.APPEntities;

namespace Repository.ReportRepository
{
    public interface IReportRepository
    {
        Task<(ReportEntity, bool, string)> GetReportByName(string name);

        Task<(ReportEntity, bool, string)> GetReportById(int id);

        Task<(ICollection<ReportEntity>, bool, string)> GetAllReports();

        Task<(bool, string)> AddReport(ReportEntity reportEntity);

        Task<(bool, string)> UpdateReport(ReportEntity reportEntity);

        Task<(bool, string)> DeleteReport(int id);
    }
}
