/*
 * Reads SQL Server identity details and reads or upserts license tokens keyed by application ID.
 * Each method begins its own child Autofac lifetime scope and resolves an ApplicationDbContext
 * from it, and both are disposed when the method ends. Exceptions are caught and returned as a
 * tuple with Success false and the exception message, so callers check the flag rather than
 * handling throws.
 */
using Autofac;
using Entities.APPDtos;
using Entities.APPEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.LicenseRepository
{
public class LicenseRepository : ILicenseRepository
{
    /// <summary>
    /// Parent scope from which each call begins a short-lived child scope for its database context.
    /// </summary>
    private readonly ILifetimeScope _scope;
    public LicenseRepository(ILifetimeScope scope)
    {
        _scope = scope;
    }
    public async Task<(ServerInfoDto?, bool Success, string Message)> GetServerInfo()
    {
        using (var scope = _scope.BeginLifetimeScope())
        {
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    // ISNULL turns a NULL server or instance name into an empty string
                    // (InstanceName is NULL on a default instance); MachineName is not wrapped.
                    var result = await dbContext.Database.SqlQuery<ServerInfoDto>(
                        $@"SELECT SERVERPROPERTY('MachineName') AS MachineName, ISNULL(@@SERVERNAME,'') AS ServerName, ISNULL(SERVERPROPERTY('InstanceName'),'') AS InstanceName"
                    ).FirstOrDefaultAsync();
                    return (result, true, "Server info retrieved successfully.");
                }
                catch (Exception ex)
                {
                    return (null, false, $"Error retrieving server info: {ex.Message}");
                }
            }
        }
    }

    public async Task<(string? Token, bool Success, string Message)> GetTokenByAppID(int appID)
    {
        using (var scope = _scope.BeginLifetimeScope())
        {
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    var license = await dbContext.License.FirstOrDefaultAsync(e => e.AppID == appID);
                    // A missing license is not an error: it gives an empty token with Success
                    // true, while a failure gives a null token with Success false, so callers can
                    // tell the two apart.
                    if (license == null)
                    {
                        return (string.Empty, true, "License not found.");
                    }
                    return (license.Token, true, string.Empty);
                }
                catch (Exception ex)
                {
                    return (null, false, ex.Message);
                }
            }
        }
    }
    public async Task<(bool Success, string Message)> SaveLicense(int appID, string token)
    {
        using (var scope = _scope.BeginLifetimeScope())
        {
            using (var dbContext = scope.Resolve<ApplicationDbContext>())
            {
                try
                {
                    // An existing row for the application ID gets its token replaced, otherwise a
                    // new row is added; a single SaveChangesAsync then writes whichever change was
                    // made.
                    var existingLicense = await dbContext.License.FirstOrDefaultAsync(e => e.AppID == appID);
                    if (existingLicense != null)
                    {
                        existingLicense.Token = token;
                        dbContext.License.Update(existingLicense);
                    }
                    else
                    {
                        var newLicense = new LicenseEntity
                        {
                            AppID = appID,
                            Token = token
                        };
                        await dbContext.License.AddAsync(newLicense);
                    }
                    await dbContext.SaveChangesAsync();
                    return (true, string.Empty);
                }
                catch (Exception ex)
                {
                    return (false, ex.Message);
                }
            }
        }
    }
}
}
