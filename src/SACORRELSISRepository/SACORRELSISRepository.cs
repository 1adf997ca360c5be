using Autofac;
using Entities.SAINTEntities;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SACORRELSISRepository
{
    /// <summary>
    /// Reads and advances document number sequences stored in SACORRELSIS, each row keyed by field
    /// name.
    /// </summary>
    public class SACORRELSISRepository : ISACORRELSISRepository
    {
        private readonly ILifetimeScope _scope;

        public SACORRELSISRepository(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<string> GetCurrentCorrel(ApplicationDbContext dbContext, string fieldName)
        {
            // If several rows share the field name, FirstOrDefaultAsync picks one with no defined
            // order.
            var correlData = await dbContext.SACORRELSIS
                .Where(e => e.FieldName == fieldName)
                .Select(e => new { e.Prefijo, e.ValueInt, e.LenCorrel })
                .FirstOrDefaultAsync();

            // An unknown field name yields "0" rather than null, so callers cannot tell it apart
            // from a real value of zero.
            if (correlData == null)
                return "0";

            // Prefix plus zero-padded value: prefix "F", value 42, length 6 gives "F000042".
            // PadLeft never truncates, so a value longer than LenCorrel comes out at full length.
            return string.Concat(
                string.IsNullOrEmpty(correlData.Prefijo) ? "" : correlData.Prefijo,
                correlData.ValueInt.ToString().PadLeft(correlData.LenCorrel, '0')
            );
        }

        /// <summary>
        /// Opens its own scope and context, so the read is not part of any caller's transaction.
        /// </summary>
        public async Task<string> GetCurrentCorrel(string fieldName)
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            // Aquí no importa cuál AddDbContext se inyecte
            // porque solo serán métodos y lo imprescindible son las "Entity" que el dbContext
            // conoce.
            // De esa manera puedo usar GetCurrentCorrel(ApplicationDbContext dbContext, string fieldName) 
            // de cualquier repositorio, asumiendo que la tabla "SACORRELSIS" existe en el "dbContext"
            // con que se llama al método.
            using ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            return await GetCurrentCorrel(dbContext, fieldName);
        }

        public async Task<string> GetNextCorrel(string fieldName)
        {
            using ILifetimeScope scope = _scope.BeginLifetimeScope();
            // Aquí no importa cuál AddDbContext se inyecte
            // porque simplemente se está llamando a un "Stored Procedure" para que retorne el próximo correlativo
            // y con este mismo método puedo utilizar únicamente, en realidad, "ApplicationDbContext".
            ApplicationDbContext dbContext = scope.Resolve<ApplicationDbContext>();
            
            // Size 20 caps the returned number; a longer value from the procedure would be cut to
            // fit.
            SqlParameter numeroOpiParam = new("@NUMEROOPI", System.Data.SqlDbType.VarChar, 20)
            { Direction = System.Data.ParameterDirection.Output };
            
            // Arguments bind by position to @p0..@p2; the fixed "00000" and "" come before the
            // field name, so the order must stay as is.
            _ = await dbContext.Database.ExecuteSqlRawAsync("EXEC SP_ADM_PROXCORREL @p0, @p1, @p2, @NUMEROOPI OUTPUT",
                                                    "00000", "", fieldName, numeroOpiParam);
            
            // The cast throws if the procedure leaves the output as DBNull.
            return (string)numeroOpiParam.Value;
        }
    }
}
