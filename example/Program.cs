// The library's example: a caller's container on the SQL Server stand-in, a few calls, their answers.
using Autofac;
using Entities.APPEntities;
using Repository.CXCConfiguratorRepository;
using Repository.DBContextFolder;
using Repository.ReportRepository;
using Stubs;

// A fresh file per run: the N format writes the Guid as 32 hex digits without hyphens, so parallel
// runs never share a file.
var file = Path.Combine(Path.GetTempPath(), $"example-{Guid.NewGuid():N}.db");
SqliteApplicationDbContext.CreateSchema(file);

var builder = new ContainerBuilder();
// Registers every concrete type of the library assembly under each interface it implements, which
// is how IReportRepository and ICXCConfiguratorRepository resolve below.
builder.RegisterAssemblyTypes(typeof(ApplicationDbContext).Assembly).AsImplementedInterfaces();
// The scan above registers types only as their interfaces, so this is the one registration of
// ApplicationDbContext as a class; its lambda runs on each resolve and gives a new context on the
// same file.
builder.Register(_ => new SqliteApplicationDbContext(file)).As<ApplicationDbContext>();
using var container = builder.Build();

var reports = container.Resolve<IReportRepository>();
Console.WriteLine($"AddReport: {await reports.AddReport(new ReportEntity { Name = "Estado de cuenta", Report = "<report/>" })}");
var (report, found, _) = await reports.GetReportByName("Estado de cuenta");
Console.WriteLine($"GetReportByName: {found}, ID {report?.ID}, {report?.Report}");

var cxc = container.Resolve<ICXCConfiguratorRepository>();
Console.WriteLine($"Receivables settings saved: {await cxc.SaveConfiguration(new CXCConfiguratorEntity { RegisterInBank = 1, CodCta = "1101", TakeAccountInTransaction = 0 })}");
var (settings, read, _) = await cxc.GetCurrentConfiguration();
Console.WriteLine($"Receivables settings read: {read}, account {settings?.CodCta}, register in bank {settings?.RegisterInBank}");

File.Delete(file);
