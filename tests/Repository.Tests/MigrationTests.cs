/*
 * Checks that the migrations create exactly the program's own tables and that the model has no
 * changes left without a migration, using the migration list and the generated script.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Repository.DBContextFolder;

namespace Repository.Tests
{
    /// <summary>
    /// Sharing ConnectionTests' xUnit collection keeps this class from running in parallel with it.
    /// </summary>
    [Collection(ConnectionTests.ConfigFileCollection)]
    public class MigrationTests
    {
        [Fact]
        public void Migrations_CreateExactlyTheProgramsTables_AndMatchTheModel()
        {
            ConnectionTests.WriteConfig("Data Source=localhost;Initial Catalog=Empresa;Integrated Security=True");
            using var context = new ApplicationDbContext();

            // id[15..] drops the 14-digit timestamp and underscore that begin each EF Core
            // migration ID, leaving the names in order.
            Assert.Equal(
                ["InitialCreate", "AddedLicenseTable", "AddedCXCReports", "ModifyPaymentVouchers"],
                context.Database.GetMigrations().Select(id => id[15..]));
            var script = context.GetService<IMigrator>().GenerateScript();
            var created = System.Text.RegularExpressions.Regex.Matches(script, @"CREATE TABLE \[(\w+)\]").Select(m => m.Groups[1].Value);
            Assert.Equal(
                new[] { "CXCConfigurator", "CXPConfigurator", "License", "Reports", "RPDispatch", "RPDispatchHistory", "RPDispatchItems", "RPDispatchSerials" },
                created.Where(t => t != "__EFMigrationsHistory").Order());
            // The script may not alter or drop tables, create views, or create indexes on tables
            // whose names start with S.
            Assert.DoesNotMatch(@"(ALTER|DROP) TABLE|CREATE (VIEW|INDEX \[\w+\] ON \[S)", script);
            Assert.False(context.Database.HasPendingModelChanges());
        }
    }
}
