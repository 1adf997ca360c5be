/*
 * Finishes ApplicationDbContext's EF Core model in two steps: ConfigureConventions first fixes
 * every decimal property at precision 28 and scale 4, then OnModelCreating sets keys and relations
 * for the host tables, the two views and the program's own tables. Host entities are kept out of
 * migrations by a loop that scans the model built so far, so that loop only works if it runs after
 * their configuration. Dispatch items and their serials link to their parents through shadow
 * foreign keys that exist only in the model.
 */
using Entities.APPEntities;
using Entities.SAINTDtos;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;

namespace Repository.DBContextFolder
{
    public partial class ApplicationDbContext
    {
        /// <summary>
        /// Amounts, prices, quantities and factors keep four decimals.
        /// </summary>
        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            // As a convention this reaches every decimal property of every mapped entity, host
            // tables included, before OnModelCreating runs; a HasPrecision on one property in
            // OnModelCreating would override it.
            configurationBuilder.Properties<decimal>().HavePrecision(28, 4);
        }

        /// <summary>
        /// Keys and relations of the host's tables and views and of the program's own tables. Each
        /// table is named after its DbSet. The host's tables already exist, so the migrations leave
        /// them out.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // No code uses a column of these tables.
            modelBuilder.Ignore<SAINSTAEntity>();
            modelBuilder.Ignore<SARETENIVAEntity>();
            modelBuilder.Ignore<SBMONEEntity>();

            // For composite keys, the order listed here is the order Find expects, e.g.
            // Find(codTbl, numGrp) for this table.
            modelBuilder.Entity<SAACAMPOSEntity>().HasKey(e => new { e.CodTbl, e.NumGrp });
            modelBuilder.Entity<SAACXCEntity>().HasKey(e => e.NroUnico);
            modelBuilder.Entity<SAACXPEntity>().HasKey(e => e.NroUnico);
            modelBuilder.Entity<SACLIEEntity>().HasKey(e => e.CodClie);
            modelBuilder.Entity<SACODBAREntity>().HasKey(e => e.CodAlte);
            modelBuilder.Entity<SACOMPEntity>().HasKey(e => new { e.CodProv, e.NumeroD, e.TipoCom });
            // Keyless: EF can query these rows but never tracks, inserts, updates or deletes them
            // through SaveChanges.
            modelBuilder.Entity<SACONFEntity>().HasNoKey();
            modelBuilder.Entity<SACONVEntity>().HasKey(e => e.CodConv);
            // WithOne() with no argument declares no navigation from an item back to its header;
            // EF pairs the item's CodConv with this table's CodConv key.
            modelBuilder.Entity<SACONVEntity>().HasMany(e => e.Items).WithOne().HasForeignKey(e => e.CodConv);
            modelBuilder.Entity<SACORRELSISEntity>().HasKey(e => e.FieldName);
            modelBuilder.Entity<SADEPOEntity>().HasKey(e => e.CodUbic);
            modelBuilder.Entity<SAESTAEntity>().HasKey(e => e.CodEsta);
            modelBuilder.Entity<SAEXISEntity>().HasKey(e => new { e.CodProd, e.CodUbic });
            modelBuilder.Entity<SAFACTEntity>().HasKey(e => new { e.CodSucu, e.TipoFac, e.NumeroD });
            // The foreign key lists the header key's three columns in the header key's own order;
            // EF rejects a count mismatch, and a different order would pair the wrong columns.
            modelBuilder.Entity<SAFACTEntity>().HasMany(e => e.InvoiceItems).WithOne().HasForeignKey(e => new { e.CodSucu, e.TipoFac, e.NumeroD });
            modelBuilder.Entity<SAFACTEntity>().HasMany(e => e.Serials).WithOne().HasForeignKey(e => new { e.CodSucu, e.TipoFac, e.NumeroD });
            modelBuilder.Entity<SAITCVEntity>().HasKey(e => new { e.CodConv, e.CodItem });
            // Line keys extend the invoice header key with NroLinea and NroLineaC, so line numbers
            // only need to be unique within one invoice.
            modelBuilder.Entity<SAITEMFACEntity>().HasKey(e => new { e.CodSucu, e.TipoFac, e.NumeroD, e.NroLinea, e.NroLineaC });
            modelBuilder.Entity<SALOTEEntity>().HasKey(e => new { e.CodProd, e.CodUbic, e.NroLote });
            modelBuilder.Entity<SAOPEREntity>().HasKey(e => e.CodOper);
            modelBuilder.Entity<SAPRODEntity>().HasKey(e => e.CodProd);
            modelBuilder.Entity<SAPROVEntity>().HasKey(e => e.CodProv);
            modelBuilder.Entity<SARGORETEntity>().HasKey(e => new { e.CodTaxs, e.Desde });
            modelBuilder.Entity<SASEPRFACEntity>().HasKey(e => new { e.CodSucu, e.TipoFac, e.NumeroD, e.NroLinea, e.NroSerial });
            modelBuilder.Entity<SASERIEntity>().HasKey(e => new { e.CodProd, e.NroSerial, e.CodUbic });
            modelBuilder.Entity<SASERVEntity>().HasKey(e => e.CodServ);
            modelBuilder.Entity<SATARJEntity>().HasKey(e => e.CodTarj);
            modelBuilder.Entity<SATAXESEntity>().HasKey(e => e.CodTaxs);
            modelBuilder.Entity<SAVENDEntity>().HasKey(e => e.CodVend);
            modelBuilder.Entity<SBBANCEntity>().HasKey(e => e.CodBanc);
            modelBuilder.Entity<SBCONFEntity>().HasNoKey();
            modelBuilder.Entity<SBCTASEntity>().HasKey(e => e.CodCta);
            modelBuilder.Entity<SBDIFEEntity>().HasKey(e => new { e.CodBanc, e.NOpe, e.NLinea });
            modelBuilder.Entity<SBDTRNEntity>().HasKey(e => new { e.CodBanc, e.NOpe, e.NLinea });
            modelBuilder.Entity<SBTRANEntity>().HasKey(e => new { e.CodBanc, e.NOpe });
            modelBuilder.Entity<SSFLDSEntity>().HasKey(e => new { e.CodNivl, e.Tabla, e.NCampo });
            modelBuilder.Entity<SSPARDEntity>().HasKey(e => new { e.CodParm, e.Modulo, e.Parametro, e.NoData });
            modelBuilder.Entity<SSPARMEntity>().HasKey(e => new { e.CodParm, e.Modulo, e.Parametro });
            modelBuilder.Entity<SSUSRSEntity>().HasKey(e => e.CodUsua);

            // Payment and instrument rows are only added and found by their header's number: the
            // table's own identity number keys them.
            foreach (var type in new[] { typeof(SAPAGCXCEntity), typeof(SAPAGCXPEntity), typeof(SAIPACXCEntity), typeof(SAIPACXPEntity), typeof(SAIPACOMEntity) })
            {
                // Property<int> declares NroUnico with its type first, as a shadow property if the
                // class lacks it, so the string-named HasKey that follows can find it.
                modelBuilder.Entity(type).Property<int>("NroUnico");
                modelBuilder.Entity(type).HasKey("NroUnico");
            }

            // Filters the model as it stands at this point by namespace, so a host entity
            // configured below this loop, or placed in another namespace, would be created by
            // migrations.
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(e => e.ClrType.Namespace == "Entities.SAINTEntities"))
            {
                modelBuilder.Entity(entityType.ClrType).ToTable(t => t.ExcludeFromMigrations());
            }

            // The two views sit outside the namespace filter above; mapping them with ToView is
            // what keeps them out of migrations, and HasNoKey makes them read-only.
            modelBuilder.Entity<VW_ADM_INSTANCIASEntity>().HasNoKey().ToView("VW_ADM_INSTANCIAS");
            modelBuilder.Entity<VW_ADM_LIBROIVACOMPRASEntity>().HasNoKey().ToView("VW_ADM_LIBROIVACOMPRAS");

            // The program's own tables, made by the migrations.
            modelBuilder.Entity<LicenseEntity>().HasKey(e => e.AppID);
            // Without this, EF would treat this single int key as database-generated and take an
            // AppID of 0 as unset; here the caller's value is always written, so AppID 3 is stored
            // as 3.
            modelBuilder.Entity<LicenseEntity>().Property(e => e.AppID).ValueGeneratedNever();
            modelBuilder.Entity<ReportEntity>().HasKey(e => e.ID);
            modelBuilder.Entity<CXCConfiguratorEntity>().HasKey(e => e.ID);
            modelBuilder.Entity<CXPConfiguratorEntity>().HasKey(e => e.ID);
            modelBuilder.Entity<DispatchEntity>().HasKey(e => e.ID);
            // DispatchItemsEntity has no DispatchID property, so this is a shadow foreign key: EF
            // fills it when items are saved through a dispatch's Items, and it can be read only
            // through EF.Property or the change tracker.
            modelBuilder.Entity<DispatchEntity>().HasMany(e => e.Items).WithOne().HasForeignKey("DispatchID");
            modelBuilder.Entity<DispatchItemsEntity>().HasKey(e => e.ID);
            // DispatchItemID is likewise a shadow key, so a serial is attached by adding it to its
            // item's Serials.
            modelBuilder.Entity<DispatchItemsEntity>().HasMany(e => e.Serials).WithOne().HasForeignKey("DispatchItemID");
            modelBuilder.Entity<DispatchItemSerials>().HasKey(e => e.ID);
            modelBuilder.Entity<DispatchHistoryEntity>().HasKey(e => e.ID);
        }
    }
}
