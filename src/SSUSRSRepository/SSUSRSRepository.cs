/*
 * Reads user data: a user row by code, a login check against a value assembled from stored
 * columns, and per-field flags for a level and table. Each method opens its own child lifetime
 * scope and resolves an ApplicationDbContext from it, so no context is shared between calls.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using System.Net;

namespace Repository.SSUSRSRepository;

public class SSUSRSRepository : ISSUSRSRepository
{
    private readonly ILifetimeScope _scope;
    public SSUSRSRepository(ILifetimeScope scope)
    {
        _scope = scope;
    }

    public async Task<SSUSRSEntity> GetUserByCodProd(string codUsua)
    {
        using var scope = _scope.BeginLifetimeScope();
        // Null when no user has this code.
        return await scope.Resolve<ApplicationDbContext>().SSUSRS.Where(e => e.CodUsua == codUsua).FirstOrDefaultAsync();
    }
    public async Task<(int success, string message)> VerificateLogin(NetworkCredential credential)
    {
        using var scope = _scope.BeginLifetimeScope();
        var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            // For the matching user, builds a string from characters at fixed positions in the
            // SData3, SData1 and SData2 columns and strips its spaces, then compares it with the
            // upper-cased password.
            var result = await dbContext.SSUSRS
                .Where(x => x.CodUsua == credential.UserName)
                .Select(x => new
                {
                    User = x,
                    Contra = $"{(char)x.SData3[174]}{(char)x.SData1[32]}{(char)x.SData2[89]}{(char)x.SData3[13]}{(char)x.SData1[206]}{(char)x.SData3[110]}{(char)x.SData3[144]}{(char)x.SData2[179]}{(char)x.SData2[8]}{(char)x.SData3[52]}".Replace(" ", string.Empty)
                })
                .FirstOrDefaultAsync();

            // Code 1 means no user and code 2 means a mismatch; the != comparison is ordinal, so
            // only the password's case is normalised.
            if (result is null)
            {
                return (1, ""); // "Usuario no existe"
            }
            else if (result!.Contra != credential.Password.ToUpper())
            {
                return (2, ""); // "Password incorrecto"
            }

            return (0, ""); // "Login correcto"
        }
        catch (Exception ex)
        {
            // Any exception raised by the query or the comparison becomes code 3 with the
            // exception's message.
            return (3, ex.Message); // "Error de servidor"
        }
    }

    public async Task<ICollection<(int, int, int)>> GetUserFieldsPermisologyAsync(string codNivl, string tableName)
    {
        using var scope = _scope.BeginLifetimeScope();
        var dbContext = scope.Resolve<ApplicationDbContext>();

        var result = await dbContext.SSFLDS.Where(e => e.CodNivl == codNivl && e.Tabla == tableName)
                .Select(e => new { e.NCampo, e.Activo, e.Editable }).ToListAsync();

        // Unpacks each row into a tuple of (NCampo, Activo, Editable), in that order; the list is
        // empty when nothing matches.
        return result.Select(e => (e.NCampo, e.Activo, e.Editable)).ToList();
    }
}
