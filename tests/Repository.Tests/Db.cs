using Autofac;
using Repository.DBContextFolder;
using Stubs;

namespace Repository.Tests
{
    /// <summary>
    /// A fresh stand-in database file, and the container built as a caller builds it: the real
    /// repositories, and the stand-in registered as ApplicationDbContext.
    /// </summary>
    public sealed class Db : IDisposable
    {
        public string File { get; } = Path.Combine(Path.GetTempPath(), $"repo-test-{Guid.NewGuid():N}.db");
        public IContainer Container { get; }

        public Db()
        {
            SqliteApplicationDbContext.CreateSchema(File);
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyTypes(typeof(ApplicationDbContext).Assembly).AsImplementedInterfaces();
            builder.Register(_ => new SqliteApplicationDbContext(File)).As<ApplicationDbContext>();
            Container = builder.Build();
        }

        public T Get<T>() where T : notnull => Container.Resolve<T>();

        /// <summary>
        /// Puts rows in straight through a context of its own.
        /// </summary>
        public void Seed(params object[] rows)
        {
            using var context = new SqliteApplicationDbContext(File);
            context.AddRange(rows);
            context.SaveChanges();
        }

        public T Query<T>(Func<ApplicationDbContext, T> read)
        {
            using var context = new SqliteApplicationDbContext(File);
            return read(context);
        }

        public void Dispose()
        {
            Container.Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            System.IO.File.Delete(File);
        }
    }
}
