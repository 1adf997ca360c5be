// Stand-in for SQL Server: no SQL Server runs on these machines, so tests and the example run the
// real repositories on EF Core's SQLite provider over a database file. It is not part of the library.
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Stubs
{
    /// <summary>
    /// ApplicationDbContext on a SQLite file. The provider is set before base.OnConfiguring runs,
    /// which then finds the options configured and reads no Application.cfg.
    /// </summary>
    public class SqliteApplicationDbContext : ApplicationDbContext
    {
        private readonly string _file;

        public SqliteApplicationDbContext(string file)
        {
            _file = file;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite($"Data Source={_file}");
            base.OnConfiguring(optionsBuilder);
        }

        /// <summary>
        /// EnsureCreated makes the host's tables here too, and each view as a plain table of the
        /// same name and columns, so rows can be put in them.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                var table = entityType.GetViewName() ?? entityType.GetTableName();
                modelBuilder.Entity(entityType.ClrType).ToView(null).ToTable(table, t => t.ExcludeFromMigrations(false));
            }
        }

        /// <summary>
        /// Makes the schema of the model in the file.
        /// </summary>
        public static void CreateSchema(string file)
        {
            using var context = new SqliteApplicationDbContext(file);
            context.Database.EnsureCreated();
        }
    }
}
