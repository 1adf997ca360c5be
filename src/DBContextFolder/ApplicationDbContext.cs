/*
 * An Entity Framework Core context for SQL Server, exposing one set per application entity
 * (licenses, reports, configurators, dispatches) and per SAINT entity. When no options are
 * supplied, it finds the encrypted file Application.cfg in the parent of the application's base
 * directory and reads it. It decrypts the text with the cryptography utility and passes the result
 * to the SQL Server provider as the connection string. The utility is created in the constructor
 * and used only while configuring.
 */
using Autofac;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using Entities.APPEntities;
using Entities.SAINTEntities;
using Utilities.CryptographyUtility;
using Entities.SAINTDtos;

namespace Repository.DBContextFolder
{
    public partial class ApplicationDbContext : DbContext
    {
        /// <summary>
        /// Decrypts the connection-string file in OnConfiguring; assigned only in the constructor,
        /// so it is set before Entity Framework asks the context to configure itself.
        /// </summary>
        private readonly ICryptographyUtility _cryptography;
        /// <summary>
        /// Each set is virtual, so a derived class can override it, for example to substitute
        /// in-memory sets.
        /// </summary>
        public virtual DbSet<LicenseEntity> License { get; set; }

        public virtual DbSet<ReportEntity> Reports{ get; set; }

        public virtual DbSet<CXCConfiguratorEntity> CXCConfigurator { get; set; }

        public virtual DbSet<CXPConfiguratorEntity> CXPConfigurator { get; set; }

        public virtual DbSet<DispatchEntity> RPDispatch { get; set; }

        public virtual DbSet<DispatchItemsEntity> RPDispatchItems { get; set; }

        public virtual DbSet<DispatchItemSerials> RPDispatchSerials { get; set; }

        public virtual DbSet<DispatchHistoryEntity> RPDispatchHistory { get; set; }

        public virtual DbSet<SACOMPEntity> SACOMP { get; set; }

        public virtual DbSet<SAIPACOMEntity> SAIPACOM { get; set; }

        public virtual DbSet<SBCONFEntity> SBCONF { get; set; }

        public virtual DbSet<SBBANCEntity> SBBANC { get; set; }

        public virtual DbSet<SBDIFEEntity> SBDIFE { get; set; }

        public virtual DbSet<SBDTRNEntity> SBDTRN { get; set; }

        public virtual DbSet<SBMONEEntity> SBMONE { get; set; }

        public virtual DbSet<SBTRANEntity> SBTRAN { get; set; }

        public virtual DbSet<SBCTASEntity> SBCTAS { get; set; }

        public virtual DbSet<SATAXESEntity> SATAXES { get; set; }

        public virtual DbSet<SARETENIVAEntity> SARETENIVA { get; set; }

        public virtual DbSet<SARGORETEntity> SARGORET { get; set; }

        public virtual DbSet<SAACXPEntity> SAACXP { get; set; }

        public virtual DbSet<SAPAGCXPEntity> SAPAGCXP { get; set; }

        public virtual DbSet<SAIPACXPEntity> SAIPACXP { get; set; }

        public virtual DbSet<SAACXCEntity> SAACXC { get; set; }

        public virtual DbSet<SAPAGCXCEntity> SAPAGCXC { get; set; }

        public virtual DbSet<SAIPACXCEntity> SAIPACXC { get; set; }

        public virtual DbSet<SATARJEntity> SATARJ { get; set; }

        public virtual DbSet<SACODBAREntity> SACODBAR { get; set; }

        public virtual DbSet<SSPARMEntity> SSPARM { get; set; }

        public virtual DbSet<SSPARDEntity> SSPARD { get; set; }

        public virtual DbSet<SSFLDSEntity> SSFLDS { get; set; }

        public virtual DbSet<SAACAMPOSEntity> SAACAMPOS { get; set; }

        public virtual DbSet<SACONFEntity> SACONF { get; set; }

        public virtual DbSet<SACLIEEntity> SACLIE { get; set; }

        public virtual DbSet<SADEPOEntity> SADEPO { get; set; }

        public virtual DbSet<SAPRODEntity> SAPROD { get; set; }

        public virtual DbSet<SASERVEntity> SASERV { get; set; }

        public virtual DbSet<SAPROVEntity> SAPROV { get; set; }

        public virtual DbSet<SAEXISEntity> SAEXIS { get; set; }

        public virtual DbSet<SSUSRSEntity> SSUSRS { get; set; }

        public virtual DbSet<SALOTEEntity> SALOTE { get; set; }

        public virtual DbSet<SASERIEntity> SASERI { get; set; }

        public virtual DbSet<SAINSTAEntity> SAINSTA { get; set; }

        public virtual DbSet<SAOPEREntity> SAOPER { get; set; }

        public virtual DbSet<SAESTAEntity> SAESTA { get; set; }

        public virtual DbSet<SAVENDEntity> SAVEND { get; set; }

        public virtual DbSet<SAFACTEntity> SAFACT { get; set; }

        public virtual DbSet<SAITEMFACEntity> SAITEMFAC { get; set; }

        public virtual DbSet<SACONVEntity> SACONV { get; set; }

        public virtual DbSet<SAITCVEntity> SAITCV { get; set; }

        public virtual DbSet<SACORRELSISEntity> SACORRELSIS { get; set; }

        public virtual DbSet<SASEPRFACEntity> SASEPRFAC { get; set; }

        public virtual DbSet<VW_ADM_INSTANCIASEntity> VW_ADM_INSTANCIAS { get; set; }

        public virtual DbSet<VW_ADM_LIBROIVACOMPRASEntity> VW_ADM_LIBROIVACOMPRAS { get; set; }

        /// <summary>
        /// Creates the utility directly rather than receiving it, so this context can be built
        /// without a container.
        /// </summary>
        public ApplicationDbContext() {
            _cryptography = new CryptographyUtility();
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // If options were already configured before this method runs, the whole block is
            // skipped and the configuration file is never read.
            if (!optionsBuilder.IsConfigured)
            {
                string strConnection;
                try
                {
                    // With a base directory of C:\app\bin\, GetDirectoryName drops the trailing
                    // separator to give C:\app\bin, GetParent gives C:\app, and the file sought is
                    // C:\app\Application.cfg.
                    string rootDirectory = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
                    string strConfigFile = "Application.cfg";
                    string fullPath = Path.Combine(Directory.GetParent(rootDirectory).FullName, strConfigFile);
                    var textFile = File.ReadAllText(fullPath);
                    // The entire file text, including any trailing newline, is handed to Decrypt,
                    // and its output is used unchanged as the connection string.
                    strConnection = _cryptography.Decrypt(textFile);
                }
                catch (Exception)
                {
                    // The exception is rethrown with its original stack and there is no fallback.
                    // If the file is missing, unreadable or cannot be decrypted, configuration
                    // fails.
                    throw;
                }
                // Sensitive data logging makes Entity Framework Core include parameter values in
                // its logs and exception messages.
                optionsBuilder.EnableSensitiveDataLogging(true).UseSqlServer(strConnection);
            }
        }

    }


}
