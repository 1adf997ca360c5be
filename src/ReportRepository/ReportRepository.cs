/*
 * Stores, fetches, changes and deletes ReportEntity rows through ApplicationDbContext. Each public
 * method opens its own child Autofac lifetime scope from the injected scope, resolves a fresh
 * context in it, and disposes both before returning. As a result, no tracked entities carry over
 * between calls and no call order is needed. Results come back as tuples: a success flag, an error
 * text that is empty on success, and for reads the data. Exceptions raised inside the database
 * work are caught and turned into a false flag with a message.
 */
using Autofac;
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.ReportRepository
{
    public class ReportRepository : IReportRepository
    {
        /// <summary>
        /// Root scope from which each call begins a short-lived child scope; it is kept for the
        /// repository's whole lifetime.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public ReportRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<(bool, string)> AddReport(ReportEntity reportEntity)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        dbContext.Reports.Add(reportEntity);
                        await dbContext.SaveChangesAsync();
                        return (true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        // Database errors often wrap the provider's error, so the inner message is
                        // taken when present; only one level is unwrapped.
                        return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        public async Task<(bool, string)> DeleteReport(int id)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        var report = await dbContext.Reports.FirstOrDefaultAsync(e => e.ID == id);
                        if (report != null)
                        {
                            dbContext.Reports.Remove(report);
                            await dbContext.SaveChangesAsync();
                        }
                        else
                        {
                            // A missing ID is reported as a failure with this fixed message rather
                            // than treated as a successful no-op.
                            return (false, "Report not found.");
                        }
                        return (true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        public async Task<(ICollection<ReportEntity>?, bool, string)> GetAllReports()
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // Loads every report into memory with no filter or paging. An empty table
                        // gives an empty list with success true; null data is returned only on
                        // failure.
                        var data = await dbContext.Reports.ToListAsync();
                        return (data, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        public async Task<(ReportEntity?, bool, string)> GetReportById(int id)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // A missing ID still returns success true with null data, so callers must
                        // check the entity as well as the flag.
                        var data = await dbContext.Reports.FirstOrDefaultAsync(e => e.ID == id);
                        return (data, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        public async Task<(ReportEntity?, bool, string)> GetReportByName(string name)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // Returns the first report whose Name equals the argument; if names
                        // repeat, which one comes back is not fixed because no ordering is
                        // applied.
                        var data = await dbContext.Reports.FirstOrDefaultAsync(e => e.Name == name);
                        return (data, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        public async Task<(bool, string)> UpdateReport(ReportEntity reportEntity)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // The stored row is loaded and only its Report field is copied from the
                        // argument. Other properties of reportEntity are ignored, so for example a
                        // changed Name is not saved.
                        var report = await dbContext.Reports.FirstOrDefaultAsync(e => e.ID == reportEntity.ID);
                        if (report == null)
                        {
                            return (false, "Report not found.");
                        }

                        report.Report = reportEntity.Report;

                        dbContext.Reports.Update(report);
                        await dbContext.SaveChangesAsync();
                        return (true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }
    }
}
