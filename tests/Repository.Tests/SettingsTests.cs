/*
 * Tests the settings, parameter, user and station repositories over seeded rows. The CXC and CXP
 * configurators are expected to keep a single row that SaveConfiguration inserts once and then
 * updates. The SACONF tests insert their settings row through raw SQL in Saconf, and User builds a
 * login row from a password so that VerificateLogin can be checked. The lookup tests seed decoy
 * rows that share all but one key with the wanted row.
 */
using System.Net;
using Entities.APPEntities;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.CXCConfiguratorRepository;
using Repository.CXPConfiguratorRepository;
using Repository.SAACAMPOSRepository;
using Repository.SACONFRepository;
using Repository.SAESTARepository;
using Repository.SAINSTARepository;
using Repository.SSPARDRepository;
using Repository.SSPARMRepository;
using Repository.SSUSRSRepository;

namespace Repository.Tests
{
    public class SettingsTests
    {
        [Fact]
        public async Task CXCSaveConfiguration_FirstInserts_SecondUpdatesTheSameRow()
        {
            using var db = new Db();
            var configurator = db.Get<ICXCConfiguratorRepository>();

            // The second save must overwrite the first, so afterwards one row holds only the
            // second call's values.
            Assert.Equal((true, ""), await configurator.SaveConfiguration(new CXCConfiguratorEntity { RegisterInBank = 1, CodCta = "A", TakeAccountInTransaction = 0 }));
            Assert.Equal((true, ""), await configurator.SaveConfiguration(new CXCConfiguratorEntity { RegisterInBank = 0, CodCta = "B", TakeAccountInTransaction = 1 }));

            var row = Assert.Single(db.Query(c => c.CXCConfigurator.ToList()));
            // The casts to int let the flags compare with the tuple of int literals.
            Assert.Equal((0, "B", 1), ((int)row.RegisterInBank, row.CodCta, (int)row.TakeAccountInTransaction));
        }

        [Fact]
        public async Task CXCGetCurrentConfiguration_ReturnsTheRow_OrNullWhenNone()
        {
            using var db = new Db();
            var configurator = db.Get<ICXCConfiguratorRepository>();
            // With no row, the result is a null configuration with success true and no message.
            Assert.Equal(((CXCConfiguratorEntity?)null, true, ""), await configurator.GetCurrentConfiguration());

            db.Seed(new CXCConfiguratorEntity { CodCta = "A" });

            Assert.Equal("A", (await configurator.GetCurrentConfiguration()).Item1.CodCta);
        }

        [Fact]
        public async Task CXPSaveConfiguration_FirstInserts_SecondUpdatesTheSameRow()
        {
            using var db = new Db();
            var configurator = db.Get<ICXPConfiguratorRepository>();

            // The same insert-then-update rule applies here as for the CXC configurator.
            Assert.Equal((true, ""), await configurator.SaveConfiguration(new CXPConfiguratorEntity { RegisterInBank = 1, CodCta = "A", TakeAccountInTransaction = 0 }));
            Assert.Equal((true, ""), await configurator.SaveConfiguration(new CXPConfiguratorEntity { RegisterInBank = 0, CodCta = "B", TakeAccountInTransaction = 1 }));

            var row = Assert.Single(db.Query(c => c.CXPConfigurator.ToList()));
            Assert.Equal((0, "B", 1), ((int)row.RegisterInBank, row.CodCta, (int)row.TakeAccountInTransaction));
        }

        [Fact]
        public async Task CXPGetCurrentConfiguration_ReturnsTheRow_OrNullWhenNone()
        {
            using var db = new Db();
            var configurator = db.Get<ICXPConfiguratorRepository>();
            Assert.Equal(((CXPConfiguratorEntity?)null, true, ""), await configurator.GetCurrentConfiguration());

            db.Seed(new CXPConfiguratorEntity { CodCta = "A" });

            Assert.Equal("A", (await configurator.GetCurrentConfiguration()).Item1.CodCta);
        }

        private static ISACONFRepository Saconf(Db db, int obliOper = 1)
        {
            // ExecuteSql turns the interpolated obliOper into a SQL parameter; the other values
            // are fixed literals, with Factor and MesCurso written as quoted text.
            db.Query(c => c.Database.ExecuteSql($"INSERT INTO SACONF (Factor, EsMoneda, ObliOper, MesCurso) VALUES ('36.5', 2, {obliOper}, '202405')"));
            return db.Get<ISACONFRepository>();
        }

        [Fact]
        public async Task GetCurrentExchangedRate_ReturnsTheFactor()
        {
            using var db = new Db();
            // The quoted Factor '36.5' is expected back as the decimal 36.5.
            Assert.Equal(36.5m, await Saconf(db).GetCurrentExchangedRate());
        }

        [Fact]
        public async Task GetExchangeType_ReturnsEsMoneda()
        {
            using var db = new Db();
            Assert.Equal(2, await Saconf(db).GetExchangeType());
        }

        [Fact]
        public async Task GetSystemCurrentMonth_ReturnsMesCurso()
        {
            using var db = new Db();
            Assert.Equal("202405", await Saconf(db).GetSystemCurrentMonth());
        }

        [Fact]
        public async Task GetSACONF_ReturnsTheSettingsRow()
        {
            using var db = new Db();
            var row = await Saconf(db).GetSACONF();
            Assert.Equal((36.5m, "202405"), (row.Factor, row.MesCurso));
        }

        [Fact]
        public async Task GetOperationTypeAreRequieredValue_IsTrueOnlyForOne()
        {
            // With no SACONF row, the answer is false rather than an error.
            using (var db = new Db())
                Assert.False(await db.Get<ISACONFRepository>().GetOperationTypeAreRequieredValue());
            // Each case uses a new Db because Saconf inserts a row on every call; ObliOper 1 gives
            // true and 2 gives false.
            using (var db = new Db())
                Assert.True(await Saconf(db, 1).GetOperationTypeAreRequieredValue());
            using (var db = new Db())
                Assert.False(await Saconf(db, 2).GetOperationTypeAreRequieredValue());
        }

        [Fact]
        public async Task GetParmByParameters_MatchesCodeModuleAndParameter()
        {
            using var db = new Db();
            // Rows that differ in one key come first in both insertion and key order.
            db.Seed(new SSPARMEntity { CodParm = "A", Modulo = 2, Parametro = 3 },
                    new SSPARMEntity { CodParm = "P", Modulo = 1, Parametro = 3 },
                    new SSPARMEntity { CodParm = "P", Modulo = 2, Parametro = 1 },
                    new SSPARMEntity { CodParm = "P", Modulo = 2, Parametro = 3 });

            // Each of the first three rows matches two of the three arguments, so a query that
            // dropped any one condition would meet a decoy before the P, 2, 3 row.
            var parm = await db.Get<ISSPARMRepository>().GetParmByParameters("P", 2, 3);

            Assert.Equal(("P", 2, 3), (parm.CodParm, parm.Modulo, parm.Parametro));
        }

        [Fact]
        public async Task GetPardByParameters_MatchesCodeModuleParameterAndNoData()
        {
            using var db = new Db();
            // Rows that differ in one key come first in both insertion and key order.
            db.Seed(new SSPARDEntity { CodParm = "A", Modulo = 2, Parametro = 3, NoData = 4 },
                    new SSPARDEntity { CodParm = "P", Modulo = 1, Parametro = 3, NoData = 4 },
                    new SSPARDEntity { CodParm = "P", Modulo = 2, Parametro = 1, NoData = 4 },
                    new SSPARDEntity { CodParm = "P", Modulo = 2, Parametro = 3, NoData = 1 },
                    new SSPARDEntity { CodParm = "P", Modulo = 2, Parametro = 3, NoData = 4 });

            // As with SSPARM, each decoy misses exactly one of the four arguments, NoData
            // included.
            var pard = await db.Get<ISSPARDRepository>().GetPardByParameters("P", 2, 3, 4);

            Assert.Equal(("P", 2, 3, 4), (pard.CodParm, pard.Modulo, pard.Parametro, pard.NoData));
        }

        /// <summary>
        /// A user whose SData1..3 hold the password's characters at the positions VerificateLogin
        /// reads, padded with spaces, which it drops.
        /// </summary>
        private static SSUSRSEntity User(string codUsua, string password)
        {
            // Each array is one longer than the largest index that at writes into it: 206, 179 and
            // 174.
            var data = new[] { new string('.', 207).ToCharArray(), new string('.', 180).ToCharArray(), new string('.', 175).ToCharArray() };
            // These are pairs of array index and character index, one per password character, in
            // password order.
            var at = new[] { (2, 174), (0, 32), (1, 89), (2, 13), (0, 206), (2, 110), (2, 144), (1, 179), (1, 8), (2, 52) };
            // PadRight fills a short password to 10 characters with spaces, so CLAVE1 gets four
            // trailing spaces; for a longer one, only the first 10 characters are written.
            var padded = password.PadRight(at.Length);
            for (var i = 0; i < at.Length; i++)
                data[at[i].Item1][at[i].Item2] = padded[i];
            return new SSUSRSEntity { CodUsua = codUsua, SData1 = new string(data[0]), SData2 = new string(data[1]), SData3 = new string(data[2]) };
        }

        [Fact]
        public async Task VerificateLogin_AnswersUnknownUser_WrongPassword_AndCorrect()
        {
            using var db = new Db();
            db.Seed(User("ANA", "CLAVE1"));
            var users = db.Get<ISSUSRSRepository>();

            // The expected codes are 1 for an unknown user, 2 for a wrong password and 0 for a
            // match.
            Assert.Equal((1, ""), await users.VerificateLogin(new NetworkCredential("LUIS", "CLAVE1")));
            Assert.Equal((2, ""), await users.VerificateLogin(new NetworkCredential("ANA", "CLAVE2")));
            // clave1 is accepted for the stored CLAVE1, so the comparison is expected to ignore
            // case.
            Assert.Equal((0, ""), await users.VerificateLogin(new NetworkCredential("ANA", "clave1")));
        }

        [Fact]
        public async Task GetUserByCodProd_ReturnsThatUser()
        {
            using var db = new Db();
            db.Seed(new SSUSRSEntity { CodUsua = "ANA", SData1 = "a" }, new SSUSRSEntity { CodUsua = "LUIS", SData1 = "l" });

            // The user is selected by CodUsua; SData1 tells the two seeded users apart.
            Assert.Equal("l", (await db.Get<ISSUSRSRepository>().GetUserByCodProd("LUIS")).SData1);
        }

        [Fact]
        public async Task GetUserFieldsPermisologyAsync_ReturnsTheFieldsOfThatLevelAndTable()
        {
            using var db = new Db();
            db.Seed(new SSFLDSEntity { CodNivl = "N1", Tabla = "SAPROD", NCampo = 1, Activo = 1, Editable = 0 },
                    new SSFLDSEntity { CodNivl = "N1", Tabla = "SAPROD", NCampo = 2, Activo = 0, Editable = 1 },
                    new SSFLDSEntity { CodNivl = "N2", Tabla = "SAPROD", NCampo = 3, Activo = 1, Editable = 1 },
                    new SSFLDSEntity { CodNivl = "N1", Tabla = "SACLIE", NCampo = 4, Activo = 1, Editable = 1 });

            var fields = await db.Get<ISSUSRSRepository>().GetUserFieldsPermisologyAsync("N1", "SAPROD");

            // The tuples are NCampo, Activo and Editable. Field 2 is inactive yet still returned,
            // while the N2 and SACLIE rows are left out; sorting by NCampo removes any dependence
            // on return order.
            Assert.Equal(new[] { (1, 1, 0), (2, 0, 1) }, fields.OrderBy(f => f.Item1));
        }

        [Fact]
        public void GetCurrentCodEsta_ReturnsThisMachinesStation_OrEmptyWhenNone()
        {
            using var db = new Db();
            db.Seed(new SAESTAEntity { CodEsta = "01", Descrip = "OTHER-PC" });
            var stations = db.Get<ISAESTARepository>();
            // Only a station whose Descrip equals this machine's name counts; OTHER-PC does not,
            // so the result is empty.
            Assert.Equal("", stations.GetCurrentCodEsta());

            db.Seed(new SAESTAEntity { CodEsta = "02", Descrip = Environment.MachineName });

            // The same repository instance sees the row seeded after its first call, so the lookup
            // is expected to read the table each time.
            Assert.Equal("02", stations.GetCurrentCodEsta());
        }

        [Fact]
        public async Task GetORDERBYFIELDByCodInst_ReturnsTheField_OrEmptyWhenNone()
        {
            using var db = new Db();
            // The two instance rows go in through raw SQL rather than Seed.
            db.Query(c => c.Database.ExecuteSqlRaw("INSERT INTO VW_ADM_INSTANCIAS (CodInst, ORDERBYFIELD) VALUES (1, 'Descrip'), (2, 'CodProd')"));
            var instances = db.Get<ISAINSTARepository>();

            Assert.Equal("CodProd", await instances.GetORDERBYFIELDByCodInst(2));
            // An unknown CodInst gives an empty string, not null.
            Assert.Equal("", await instances.GetORDERBYFIELDByCodInst(9));
        }

        [Fact]
        public async Task GetSAACAMPOByCodTblAndNumGrp_MatchesTableAndGroup()
        {
            using var db = new Db();
            db.Seed(new SAACAMPOSEntity { CodTbl = "SACLIE", NumGrp = 2, NombCpo = "Zona" },
                    new SAACAMPOSEntity { CodTbl = "SAPROD", NumGrp = 1, NombCpo = "Talla" },
                    new SAACAMPOSEntity { CodTbl = "SAPROD", NumGrp = 2, NombCpo = "Color" });

            // The SACLIE group 2 and SAPROD group 1 rows each share one key with the wanted row.
            var (field, success, message) = await db.Get<ISAACAMPOSRepository>().GetSAACAMPOByCodTblAndNumGrp("SAPROD", 2);

            Assert.Equal(("Color", true, ""), (field.NombCpo, success, message));
        }
    }
}
