/*
 * Returns the name of the table that links each SADEPO row to a branch number, creating and
 * registering that table the first time. The SQL batch decides between the two paths on the server
 * and returns a single value. Each call opens a child Autofac scope, resolves its own
 * ApplicationDbContext there and runs the batch on that context's raw connection.
 */
using Autofac;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.AdditionalSAINTTablesRepository
{
    /// <summary>
    /// Bypasses LINQ and sends one hand-written SQL batch on each call.
    /// </summary>
    public class AdditionalSAINTTablesRepository : IAdditionalSAINTTablesRepository
    {
        /// <summary>
        /// The parent scope; a child scope is opened from it for each call.
        /// </summary>
        private readonly ILifetimeScope _scope;

        public AdditionalSAINTTablesRepository(ILifetimeScope scope) {
            _scope = scope;
        }

        /// <summary>
        /// Returns null if the scalar is not a string.
        /// </summary>
        public async Task<string> GetBranchTableName() {
            // The child scope, and the context resolved in it, end when this method returns.
            using (var scope = _scope.BeginLifetimeScope()) {
                using (var dbContext = scope.Resolve<ApplicationDbContext>()) {
                    using (var connection = dbContext.Database.GetDbConnection())
                    {
                        // If SAACAMPOS already has a Sucursal field of type 56 for SADEPO, the
                        // name comes from the highest NumGrp. Otherwise the next group number is
                        // MAX(NumGrp)+1 from SAAGRUPOS, or 1 when there are none. For example, if
                        // the highest is 3, the batch creates SADEPO_04 (CodUbic, Sucursal),
                        // clears and refills the SAACAMPOS, SAAOPER, SATABL and SAFIEL rows for
                        // group 4, and returns 'SADEPO_04'.
                        var query = $@"
                                IF EXISTS (SELECT * FROM SAACAMPOS WHERE CodTbl = 'SADEPO' AND NombCpo = 'Sucursal' AND TipoCpo = 56)
                                BEGIN
                                 SELECT TOP 1 'SADEPO_0' + CAST(NumGrp AS VARCHAR(10))
                                 FROM SAACAMPOS
                                 WHERE CodTbl = 'SADEPO' AND NombCpo = 'Sucursal' AND TipoCpo = 56
                                 ORDER BY NumGrp DESC
                                END
                                ELSE
                                BEGIN
                                 DECLARE @NumGrupo varchar(10) = CONVERT(varchar(10),(SELECT ISNULL(MAX(NumGrp)+1, 1) FROM SAAGRUPOS WHERE CodTbl = 'SADEPO'))

                                 Insert into SAAGRUPOS (CodTbl,NumGrp,NombreGrp,AliasGrp, [EsTrans],[NMeses],[NMovim])
                                 Values('SADEPO',@NumGrupo,'Sucursal','Sucursal',0,0,0)

                                 EXEC('CREATE TABLE [dbo].[SADEPO_0'+@NumGrupo+'](
                                    [CodUbic] [varchar](10) NULL,
                                    [Sucursal] [int] NULL) ON [PRIMARY]')

                                    DECLARE @sql NVARCHAR(MAX);
                                 SET @sql = 'DELETE FROM SAACAMPOS WHERE (CodTbl=''' + 'SADEPO' + ''') AND (NumGrp=0' + @NumGrupo + ')';
                                 EXEC sp_executesql @sql;

                                 Insert into SAACAMPOS (CodTbl,NumGrp,NombCpo,AliasCpo,TipoCpo,Longitud,Requerido,CBusqueda, Value)
                                 Values('SADEPO', @NumGrupo,'Sucursal','Sucursal',56,35,1,0, 'Principal  Sucursal')

                                 Insert into SAAOPER (CodTbl,NumGrp,NroOper,PDtaReq)
                                 Values('SADEPO',@NumGrupo,200,0)

                                 Delete SATABL Where (TableName='SADEPO_0' + @NumGrupo)

                                 Delete SAFIEL Where (TableName='SADEPO_0' + @NumGrupo)

                                 Insert into SATABL (TableName,TableAlias)
                                 Values('SADEPO_0' + @NumGrupo, 'Deposito:Sucursal')

                                 INSERT INTO SAFIEL (TableName, FieldName, FieldAlias,  DataType, Selectable, Searchable,  Sortable, AutoSearch, Mandatory)
                                 VALUES ('SADEPO_0' + @NumGrupo, 'CodUbic', 'Cod_Deposito', 'dtString', 'T', 'T', 'T', 'F', 'F')

                                 INSERT INTO SAFIEL (TableName, FieldName, FieldAlias,  DataType, Selectable, Searchable,  Sortable, AutoSearch, Mandatory)
                                 VALUES ('SADEPO_0' + @NumGrupo, 'Sucursal', 'Sucursal', 'dtLongInt', 'T', 'T', 'T', 'F', 'F')


	                             SELECT 'SADEPO_0' + @NumGrupo
                                END";

                        // The command runs directly on this connection rather than through EF
                        // queries, so it is opened here.
                        await connection.OpenAsync();

                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText = query;
                            // The value is the first column of the first row, which is the final
                            // SELECT in either branch.
                            return await command.ExecuteScalarAsync() as string;
                        }
                    }
                }
            }
        }
    }
}
