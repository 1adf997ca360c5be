/*
 * Keeps per-location stock quantities of product lots in the SALOTE table. It can list the lots of
 * a product at a location, subtract a quantity from one lot, or move a quantity of a lot between
 * two locations. Each method begins its own child lifetime scope and resolves a fresh
 * ApplicationDbContext that is disposed when the method ends, so no tracked entities carry over
 * between calls.
 */
using Autofac;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.SALOTERepository;

public class SALOTERepository(ILifetimeScope scope) : ISALOTERepository
{
    /// <summary>
    /// Root scope from which each call creates and disposes its own child scope.
    /// </summary>
    private readonly ILifetimeScope _scope = scope;

    /// <summary>
    /// Lowers the stock of one lot row, found by lot number, product and location, by quantity and
    /// saves at once; a row holding 10 with quantity 4 is left at 6.
    /// </summary>
    public async Task DischargeBranchsExistence(string codProd, decimal quantity, string codUbic, string nroLote)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            var rowToUpdate = await dbContext.SALOTE.FirstOrDefaultAsync(e => e.NroLote == nroLote && e.CodProd == codProd && e.CodUbic == codUbic);
            rowToUpdate.Cantidad = rowToUpdate.Cantidad - quantity;

            dbContext.SALOTE.Update(rowToUpdate);
            dbContext.SaveChanges();
        }
        catch(Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns the matching lot row, or null when none matches; rows at zero quantity are still
    /// returned here.
    /// </summary>
    public async Task<SALOTEEntity> FindBatchByNroLoteAndCodUbic(string codProd, string codUbic, string nroLote)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            return await dbContext.SALOTE.FirstOrDefaultAsync(e => e.CodProd == codProd && e.CodUbic == codUbic && e.NroLote == nroLote);
        }
        catch(Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Only lots with quantity above zero are listed, so lots emptied by discharges or transfers
    /// drop out.
    /// </summary>
    public async Task<IEnumerable<SALOTEEntity>> GetBatchListByCodProdAndCodUbic(string codProd, string codUbic)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            return await dbContext.SALOTE.Where(e => e.CodProd == codProd && e.CodUbic == codUbic && e.Cantidad > 0).ToListAsync();
        }
        catch(Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Moves quantity of one lot from location codUbicF to codUbicT; both rows are tracked by the
    /// same context, so every change below is written by the single SaveChanges call.
    /// </summary>
    public async Task TransferBranchsExistence(string codProd, decimal quantity, string codUbicF, string codUbicT, string nroLote)
    {
        using var scope = _scope.BeginLifetimeScope();
        using var dbContext = scope.Resolve<ApplicationDbContext>();

        try
        {
            var fromBatch = await dbContext.SALOTE.FirstOrDefaultAsync(e => e.NroLote == nroLote && e.CodProd == codProd && e.CodUbic == codUbicF);

            var toBatch = await dbContext.SALOTE.FirstOrDefaultAsync(e => e.NroLote == nroLote && e.CodProd == codProd && e.CodUbic == codUbicT);

            // With no destination row, a new one is created holding just the moved quantity, with
            // CodSucu fixed at "00000", CantidadU at 0, and cost, dates and every price copied
            // from the source; moving 3 out of a source holding 10 gives a new row of 3 and leaves
            // the source at 7.
            if (toBatch is null)
            {
                var newTransferedBatch = new SALOTEEntity
                {
                    CodSucu = "00000",
                    CodProd = codProd,
                    Cantidad = quantity,
                    CantidadU = 0,
                    CodUbic = codUbicT,
                    Costo = fromBatch.Costo,
                    FechaE = fromBatch.FechaE,
                    FechaV = fromBatch.FechaV,
                    NroLote = nroLote,
                    PuestoI = fromBatch.PuestoI,
                    Precio1 = fromBatch.Precio1,
                    Precio2 = fromBatch.Precio2,
                    Precio3 = fromBatch.Precio3,
                    PrecioI1 = fromBatch.PrecioI1,
                    PrecioI2 = fromBatch.PrecioI2,
                    PrecioI3 = fromBatch.PrecioI3,
                    PrecioU = fromBatch.PrecioU,
                    PrecioU1 = fromBatch.PrecioU1,
                    PrecioU2 = fromBatch.PrecioU2,
                    PrecioU3 = fromBatch.PrecioU3,
                    PrecioUI1 = fromBatch.PrecioUI1,
                    PrecioUI2 = fromBatch.PrecioUI2,
                    PrecioUI3 = fromBatch.PrecioUI3
                };

                dbContext.SALOTE.Add(newTransferedBatch);
            }
            else
            {
                // An existing destination row is added to instead: holding 5, it becomes 8 after
                // moving 3.
                toBatch.Cantidad = toBatch.Cantidad + quantity;
                dbContext.SALOTE.Update(toBatch);
            }
            // Both sides are saved together once the source is reduced, so a failed transfer
            // writes nothing.
            fromBatch.Cantidad = fromBatch.Cantidad - quantity;
            dbContext.SALOTE.Update(fromBatch);
            dbContext.SaveChanges();
        }
        catch (Exception ex)
        {
            throw ex; 
        }
    }
}
