/*
 * Checks the license and report repositories against seeded rows. Each test creates a Db, seeds
 * rows where needed, fetches the repository through db.Get and compares the returned tuples, then
 * reads the table back with db.Query to see what was actually stored. The two repositories answer
 * a miss differently: a missing license comes back with success true and a message, while a
 * missing report comes back with success false.
 */
using Entities.APPEntities;
using Repository.LicenseRepository;
using Repository.ReportRepository;

namespace Repository.Tests
{
    public class LicenseAndReportTests
    {
        [Fact]
        public async Task SaveLicense_SavedTwice_GetTokenByAppIDReturnsTheLastToken()
        {
            using var db = new Db();
            var licenses = db.Get<ILicenseRepository>();

            // Both saves for app 7 report success, yet only one row remains afterwards, so a
            // second save for the same AppID is expected to overwrite the token rather than add a
            // row.
            Assert.Equal((true, ""), await licenses.SaveLicense(7, "first"));
            Assert.Equal((true, ""), await licenses.SaveLicense(7, "second"));

            Assert.Equal(("second", true, ""), await licenses.GetTokenByAppID(7));
            Assert.Single(db.Query(c => c.License.ToList()));
        }

        [Fact]
        public async Task GetTokenByAppID_UnknownApp_ReturnsLicenseNotFound()
        {
            using var db = new Db();
            db.Seed(new LicenseEntity { AppID = 7, Token = "abc" });

            // Asking for app 8 when only app 7 exists yields an empty token with success still
            // true, so only the message signals the miss.
            Assert.Equal(("", true, "License not found."), await db.Get<ILicenseRepository>().GetTokenByAppID(8));
        }

        [Fact]
        public async Task GetServerInfo_WhenTheQueryFails_ReturnsFalseWithTheError()
        {
            using var db = new Db();

            // Nothing is seeded here; the test expects the server-info query itself to fail,
            // giving a null result and the caught error text after the fixed prefix.
            var (info, success, message) = await db.Get<ILicenseRepository>().GetServerInfo();

            Assert.Null(info);
            Assert.False(success);
            Assert.StartsWith("Error retrieving server info: ", message);
        }

        [Fact]
        public async Task AddReport_StoresTheReport()
        {
            using var db = new Db();

            var result = await db.Get<IReportRepository>().AddReport(new ReportEntity { Name = "Sales", Report = "<xml/>" });

            Assert.Equal((true, ""), result);
            var row = Assert.Single(db.Query(c => c.Reports.ToList()));
            Assert.Equal(("Sales", "<xml/>"), (row.Name, row.Report));
        }

        [Fact]
        public async Task UpdateReport_ChangesOnlyTheReport()
        {
            using var db = new Db();
            db.Seed(new ReportEntity { ID = 1, Name = "Sales", Report = "<old/>" });

            // The update carries a different Name, but the stored row keeps Sales and takes only
            // the new Report text.
            var result = await db.Get<IReportRepository>().UpdateReport(new ReportEntity { ID = 1, Name = "Other", Report = "<new/>" });

            Assert.Equal((true, ""), result);
            var row = db.Query(c => c.Reports.Single());
            Assert.Equal(("Sales", "<new/>"), (row.Name, row.Report));
        }

        [Fact]
        public async Task DeleteReport_RemovesTheReport()
        {
            using var db = new Db();
            db.Seed(new ReportEntity { ID = 1, Name = "Sales" }, new ReportEntity { ID = 2, Name = "Stock" });

            Assert.Equal((true, ""), await db.Get<IReportRepository>().DeleteReport(1));

            // Of the two seeded reports, only ID 2 may remain after deleting ID 1.
            Assert.Equal(2, db.Query(c => c.Reports.Single()).ID);
        }

        [Fact]
        public async Task DeleteAndUpdateReport_MissingId_ReturnReportNotFound()
        {
            using var db = new Db();
            var reports = db.Get<IReportRepository>();

            Assert.Equal((false, "Report not found."), await reports.DeleteReport(9));
            Assert.Equal((false, "Report not found."), await reports.UpdateReport(new ReportEntity { ID = 9, Report = "<new/>" }));
            // The table stays empty, so an update for a missing ID must not insert the report
            // instead.
            Assert.Empty(db.Query(c => c.Reports.ToList()));
        }

        [Fact]
        public async Task GetReportById_ReturnsTheReport_AndNullForAMissingId()
        {
            using var db = new Db();
            db.Seed(new ReportEntity { ID = 1, Name = "Sales" }, new ReportEntity { ID = 2, Name = "Stock" });
            var reports = db.Get<IReportRepository>();

            var (report, success, _) = await reports.GetReportById(2);
            Assert.True(success);
            Assert.Equal("Stock", report.Name);
            // A missing ID gives a null report; its success flag is not checked here.
            Assert.Null((await reports.GetReportById(9)).Item1);
        }

        [Fact]
        public async Task GetReportByName_ReturnsTheReportOfThatName()
        {
            using var db = new Db();
            db.Seed(new ReportEntity { ID = 1, Name = "Sales" }, new ReportEntity { ID = 2, Name = "Stock" });

            var (report, success, _) = await db.Get<IReportRepository>().GetReportByName("Stock");

            Assert.True(success);
            Assert.Equal(2, report.ID);
        }

        [Fact]
        public async Task GetAllReports_ReturnsEveryReport()
        {
            using var db = new Db();
            db.Seed(new ReportEntity { ID = 1, Name = "Sales" }, new ReportEntity { ID = 2, Name = "Stock" });

            var (reports, success, _) = await db.Get<IReportRepository>().GetAllReports();

            Assert.True(success);
            // IDs are sorted before comparing because the repository's return order is not
            // asserted.
            Assert.Equal(new[] { 1, 2 }, reports.Select(r => r.ID).Order());
        }
    }
}
