/*
 * Exercises the lookup repositories over seeded tables of banks, bank accounts, payment
 * instruments, taxes and withholding ranges, sellers and operation types. Single-code lookups are
 * expected to report success with a null entity when nothing matches. The filter searches match
 * text against code or description ignoring case, narrow by type or flag arguments, and page by a
 * skip count: 11 rows a page for accounts and operation types, 40 for sellers. SeedOperations
 * builds a shared set of operation types whose Rango strings mark, one character per position,
 * which kinds each belongs to.
 */
using Entities.SAINTEntities;
using Repository.SAOPERRepository;
using Repository.SATARJRepository;
using Repository.SATAXESRepository;
using Repository.SAVENDRepository;
using Repository.SBBANCRepository;
using Repository.SBCTASRepository;

namespace Repository.Tests
{
    public class LookupTests
    {
        [Fact]
        public async Task GetByCodBanc_ReturnsTheBank_AndSuccessWithNullWhenMissing()
        {
            using var db = new Db();
            db.Seed(new SBBANCEntity { CodBanc = "B1", Descripcion = "Banco Uno" });
            var banks = db.Get<ISBBANCRepository>();

            var (bank, success, _) = await banks.GetByCodBanc("B1");
            Assert.True(success);
            Assert.Equal("Banco Uno", bank.Descripcion);

            // A missing code is not an error: success stays true and only the entity is null.
            var missing = await banks.GetByCodBanc("B2");
            Assert.True(missing.success);
            Assert.Null(missing.entity);
        }

        [Fact]
        public async Task SearchBankAccountByCodCta_MatchesOnlyMovementAccounts_OfTheGivenBankFlag()
        {
            using var db = new Db();
            db.Seed(
                new SBCTASEntity { CodCta = "C1", CtaMov = 1, EsBanco = 1 },
                new SBCTASEntity { CodCta = "C2", CtaMov = 0, EsBanco = 1 });
            var accounts = db.Get<ISBCTASRepository>();

            // C1 is a movement account with EsBanco 1, so a null bank flag matches it, 1 matches
            // it and 0 does not.
            Assert.Equal("C1", (await accounts.SearchBankAccountByCodCta("C1", null)).entity.CodCta);
            Assert.NotNull((await accounts.SearchBankAccountByCodCta("C1", 1)).entity);
            Assert.Null((await accounts.SearchBankAccountByCodCta("C1", 0)).entity);
            // C2 has CtaMov 0 and is never found, even with no bank flag given.
            var notMovement = await accounts.SearchBankAccountByCodCta("C2", null);
            Assert.True(notMovement.success);
            Assert.Null(notMovement.entity);
        }

        [Fact]
        public async Task SearchBankAccountsByFilter_MatchesCodeOrDescriptionIgnoringCase_TypeAndMovement_ElevenAPage()
        {
            using var db = new Db();
            // Thirteen Caja rows, A10 to A22, plus X2 below, leave EsBanco unset and are expected
            // to count as type 0, making 14 such movement accounts in all.
            db.Seed(Enumerable.Range(10, 13).Select(i => new SBCTASEntity { CodCta = $"A{i}", Descripcion = "Caja", CtaMov = 1 }).ToArray());
            db.Seed(
                new SBCTASEntity { CodCta = "MERC1", Descripcion = "Banco Mercantil", CtaMov = 1, EsBanco = 1 },
                new SBCTASEntity { CodCta = "X1", Descripcion = "Mercantil total", CtaMov = 0, EsBanco = 1 },
                new SBCTASEntity { CodCta = "X2", Descripcion = "Otra", CtaMov = 1 });
            var accounts = db.Get<ISBCTASRepository>();

            // X1 also contains Mercantil but has CtaMov 0, so only MERC1 comes back; the
            // lower-case filter matches Banco Mercantil ignoring case.
            var byDescription = await accounts.SearchBankAccountsByFilter("mercantil", 0, null);
            Assert.Equal(["MERC1"], byDescription.sbctasCollection.Select(e => e.CodCta));
            Assert.Equal(["MERC1"], (await accounts.SearchBankAccountsByFilter("merc", 0, 1)).sbctasCollection.Select(e => e.CodCta));
            Assert.Empty((await accounts.SearchBankAccountsByFilter("merc", 0, 0)).sbctasCollection);
            // With an empty filter and type 0, the 14 matches page as 11 at skip 0 and the
            // remaining 3 at skip 11, so the second argument is a row offset.
            Assert.Equal(11, (await accounts.SearchBankAccountsByFilter("", 0, 0)).sbctasCollection.Count);
            Assert.Equal(3, (await accounts.SearchBankAccountsByFilter("", 11, 0)).sbctasCollection.Count);
        }

        [Fact]
        public async Task SearchPaymentInstrumentByCodTarj_ReturnsTheInstrument_AndSuccessWithNullWhenMissing()
        {
            using var db = new Db();
            db.Seed(new SATARJEntity { CodTarj = "VISA", Descrip = "Visa", TipoIns = 1 });
            var instruments = db.Get<ISATARJRepository>();

            var (instrument, success, _) = await instruments.SearchPaymentInstrumentByCodTarj("VISA");
            Assert.True(success);
            Assert.Equal("Visa", instrument.Descrip);

            var missing = await instruments.SearchPaymentInstrumentByCodTarj("MC");
            Assert.True(missing.success);
            Assert.Null(missing.entity);
        }

        [Fact]
        public async Task SearchPaymentInstrumentsByFilter_MatchesCodeOrDescriptionIgnoringCase_AndTypeWhenGiven()
        {
            using var db = new Db();
            db.Seed(
                new SATARJEntity { CodTarj = "VISA", Descrip = "Tarjeta", TipoIns = 1 },
                new SATARJEntity { CodTarj = "DEB", Descrip = "Debito Visa", TipoIns = 2 },
                new SATARJEntity { CodTarj = "EFE", Descrip = "Efectivo", TipoIns = 1 });
            var instruments = db.Get<ISATARJRepository>();

            // Codes are sorted here, so these checks test which rows match, not their order.
            var codes = async (string filter, int? type) =>
                (await instruments.SearchPaymentInstrumentsByFilter(filter, 0, type)).satarjCollection.Select(e => e.CodTarj).Order();

            // With no type, visa matches VISA by code and DEB through its description Debito Visa;
            // type 1 drops DEB, which is type 2.
            Assert.Equal(["DEB", "VISA"], await codes("visa", null));
            Assert.Equal(["VISA"], await codes("visa", 1));
            // An empty filter matches every instrument, leaving only the type test: EFE and VISA
            // are type 1.
            Assert.Equal(["EFE", "VISA"], await codes("", 1));
        }

        [Fact]
        public async Task GetAllWithFilter_WantsFlag1WhereAsked1_AnyWhereAsked0_OnlyActiveWithholdings_AndTheFilter()
        {
            using var db = new Db();
            db.Seed(
                new SATAXESEntity { CodTaxs = "RV", Descrip = "Ret venta", EsTaxVenta = 1, EsTaxCompra = 0, EsReten = 1, Activo = 1 },
                new SATAXESEntity { CodTaxs = "RC", Descrip = "Ret compra", EsTaxVenta = 0, EsTaxCompra = 1, EsReten = 1, Activo = 1 },
                new SATAXESEntity { CodTaxs = "RA", Descrip = "Ret ambas", EsTaxVenta = 1, EsTaxCompra = 1, EsReten = 1, Activo = 1 },
                new SATAXESEntity { CodTaxs = "IVA", Descrip = "Impuesto", EsTaxVenta = 1, EsTaxCompra = 1, EsReten = 0, Activo = 1 },
                new SATAXESEntity { CodTaxs = "OLD", Descrip = "Ret vieja", EsTaxVenta = 1, EsTaxCompra = 1, EsReten = 1, Activo = 0 });
            var taxes = db.Get<ISATAXESRepository>();

            var codes = async (string filter, short vta, short compra) =>
                (await taxes.GetAllWithFilter(filter, vta, compra)).satataxesCollection.Select(e => e.CodTaxs).Order();

            // A flag of 1 demands that the stored flag be 1, while 0 leaves it unchecked. RA,
            // which has both flags, appears for every pair, and 0, 0 returns all three active
            // withholdings.
            Assert.Equal(["RA", "RV"], await codes("", 1, 0));
            Assert.Equal(["RA", "RC"], await codes("", 0, 1));
            Assert.Equal(["RA"], await codes("", 1, 1));
            // IVA is never returned because EsReten is 0, and OLD never because Activo is 0.
            Assert.Equal(["RA", "RC", "RV"], await codes("", 0, 0));
            // COMPRA matches Ret compra only through a case-insensitive description match.
            Assert.Equal(["RC"], await codes("COMPRA", 0, 0));
        }

        [Fact]
        public async Task GetByCodTaxs_NeedsBothFlagsEqual_AndAnActiveWithholding()
        {
            using var db = new Db();
            db.Seed(
                new SATAXESEntity { CodTaxs = "RV", EsTaxVenta = 1, EsTaxCompra = 0, EsReten = 1, Activo = 1 },
                new SATAXESEntity { CodTaxs = "OLD", EsTaxVenta = 1, EsTaxCompra = 0, EsReten = 1, Activo = 0 });
            var taxes = db.Get<ISATAXESRepository>();

            var (tax, success, _) = await taxes.GetByCodTaxs("RV", 1, 0);
            Assert.True(success);
            Assert.Equal("RV", tax.CodTaxs);
            // Unlike GetAllWithFilter, both flags must equal the stored ones: RV has EsTaxVenta 1
            // and EsTaxCompra 0, so asking for 1, 1 finds nothing.
            Assert.Null((await taxes.GetByCodTaxs("RV", 1, 1)).satataxesEntity);
            // OLD matches the flags but is inactive, so it is not found.
            Assert.Null((await taxes.GetByCodTaxs("OLD", 1, 0)).satataxesEntity);
        }

        [Fact]
        public async Task GetWithholdingPercentage_ReturnsTheMontoOfTheRange_BoundsInclusive_AndFailsOutsideAnyRange()
        {
            using var db = new Db();
            db.Seed(
                new SARGORETEntity { CodTaxs = "ISLR", Desde = 0m, Hasta = 1000m, Monto = 1m },
                new SARGORETEntity { CodTaxs = "ISLR", Desde = 1000.01m, Hasta = 5000m, Monto = 3m },
                new SARGORETEntity { CodTaxs = "OTRO", Desde = 0m, Hasta = 99999m, Monto = 9m });
            var taxes = db.Get<ISATAXESRepository>();

            // Both range ends count: 1000 is the Hasta of the first ISLR range and gives 1, and
            // 1000.01 is the Desde of the second and gives 3.
            Assert.Equal((1m, true, ""), await taxes.GetWithholdingPercentage("ISLR", 1000m));
            Assert.Equal((3m, true, ""), await taxes.GetWithholdingPercentage("ISLR", 1000.01m));

            // 6000 lies inside the OTRO range but above every ISLR range, so the CodTaxs filter
            // leaves nothing and the call fails with 0 and the message.
            var (porcentaje, success, message) = await taxes.GetWithholdingPercentage("ISLR", 6000m);
            Assert.False(success);
            Assert.Equal(0m, porcentaje);
            Assert.Equal("No se encontró la retención para el rango de base imponible proporcionado.", message);
        }

        [Fact]
        public async Task GetSellerByCodVend_ReturnsTheSeller_AndSuccessWithNullWhenMissing()
        {
            using var db = new Db();
            db.Seed(new SAVENDEntity { CodVend = "V1", Descrip = "Ana" });
            var sellers = db.Get<ISAVENDRepository>();

            var (seller, success, _) = await sellers.GetSellerByCodVend("V1");
            Assert.True(success);
            Assert.Equal("Ana", seller.Descrip);

            var missing = await sellers.GetSellerByCodVend("V2");
            Assert.True(missing.success);
            Assert.Null(missing.entity);
        }

        [Fact]
        public async Task GetAllSellersWithFilterAsync_MatchesIgnoringCase_OrderedByCode_FortyAPage_CountOfAllMatches()
        {
            using var db = new Db();
            // The rows are seeded in reverse, V44 first down to V00, so a correct first page shows
            // the repository sorts by code rather than keeping insertion order.
            db.Seed(Enumerable.Range(0, 45).Select(i => new SAVENDEntity { CodVend = $"V{44 - i:00}", Descrip = "Vendedor" }).ToArray());
            // X1 matches pe through Pedro Perez, and PE1 matches through its code alone, with no
            // description set.
            db.Seed(new SAVENDEntity { CodVend = "X1", Descrip = "Pedro Perez" }, new SAVENDEntity { CodVend = "PE1" });
            var sellers = db.Get<ISAVENDRepository>();

            var first = await sellers.GetAllSellersWithFilterAsync("vendedor", 0);
            // count covers all 45 matches, not just the 40 rows of the page.
            Assert.Equal(45, first.count);
            Assert.Equal(Enumerable.Range(0, 40).Select(i => $"V{i:00}"), first.savendCollection.Select(e => e.CodVend));

            // A skip of 40 leaves the last 5, V40 to V44, and the upper-case filter still matches.
            var last = await sellers.GetAllSellersWithFilterAsync("VENDEDOR", 40);
            Assert.Equal((45, 5), (last.count, last.savendCollection.Count));
            Assert.Equal("V40", last.savendCollection.First().CodVend);

            Assert.Equal(["PE1", "X1"], (await sellers.GetAllSellersWithFilterAsync("pe", 0)).savendCollection.Select(e => e.CodVend));
        }

        // Rango positions: 0 sales, 1 purchases, 2 and 3 charge and discharge, 4 transfers.
        private static Db SeedOperations()
        {
            var db = new Db();
            // SIN has no Rango at all and is expected to be left out of every query below. CAR
            // sets position 2 only, which separates a one-position match from the two positions
            // that charge and discharge need.
            db.Seed(
                new SAOPEREntity { CodOper = "VTA", Descrip = "Ventas", Rango = "10000" },
                new SAOPEREntity { CodOper = "COM", Descrip = "Compras", Rango = "01000" },
                new SAOPEREntity { CodOper = "CYD", Descrip = "Cargos y descargos", Rango = "00110" },
                new SAOPEREntity { CodOper = "CAR", Descrip = "Solo cargos", Rango = "00100" },
                new SAOPEREntity { CodOper = "TRA", Descrip = "Traslados", Rango = "00001" },
                new SAOPEREntity { CodOper = "SIN", Descrip = "Sin rango" });
            return db;
        }

        [Fact]
        public async Task GetAllOperationTypesForSales_ReadsRangoPosition0()
        {
            using var db = SeedOperations();
            Assert.Equal(["VTA"], (await db.Get<ISAOPERRepository>().GetAllOperationTypesForSales()).Select(e => e.CodOper));
        }

        [Fact]
        public async Task GetAllOperationTypesForPurchases_ReadsRangoPosition1()
        {
            using var db = SeedOperations();
            Assert.Equal(["COM"], (await db.Get<ISAOPERRepository>().GetAllOperationTypesForPurchases()).Select(e => e.CodOper));
        }

        [Fact]
        public async Task GetAllOperationTypesForChargeAndDischarge_NeedsRangoPositions2And3()
        {
            using var db = SeedOperations();
            // CAR has a 1 at position 2 but not at 3, so only CYD, which has both, qualifies.
            Assert.Equal(["CYD"], (await db.Get<ISAOPERRepository>().GetAllOperationTypesForChargeAndDischarge()).Select(e => e.CodOper));
        }

        [Fact]
        public async Task GetAllOperationTypesForTransfers_ReadsRangoPosition4()
        {
            using var db = SeedOperations();
            Assert.Equal(["TRA"], (await db.Get<ISAOPERRepository>().GetAllOperationTypesForTransfers()).Select(e => e.CodOper));
        }

        [Fact]
        public async Task GetByCodOper_MatchesTheCodeWhenTheRangoPositionEqualsTheValue()
        {
            using var db = SeedOperations();
            var operations = db.Get<ISAOPERRepository>();

            // The arguments are position, wanted value and code; COM has a 1 at position 1.
            var (operation, success, _) = await operations.GetByCodOper(1, 1, "COM");
            Assert.True(success);
            Assert.Equal("Compras", operation!.Descrip);
            // Position 0 of COM is 0, so asking for 1 there finds nothing while asking for 0 finds
            // it: the value is compared with the character at that position.
            Assert.Null((await operations.GetByCodOper(0, 1, "COM")).Item1);
            Assert.Equal("COM", (await operations.GetByCodOper(0, 0, "COM")).Item1!.CodOper);
        }

        [Fact]
        public async Task SearchWithFilter_MatchesCodeOrDescriptionIgnoringCase_AtTheRangoPosition_ElevenAPage()
        {
            using var db = SeedOperations();
            // Twelve transfer rows, T10 to T21, join TRA at position 4, making 13 there.
            db.Seed(Enumerable.Range(10, 12).Select(i => new SAOPEREntity { CodOper = $"T{i}", Descrip = "Otro", Rango = "00001" }).ToArray());
            var operations = db.Get<ISAOPERRepository>();

            var codes = async (int index, int value, string filter, int skip) =>
                (await operations.SearchWithFilter(index, value, filter, skip)).Item1!.Select(e => e.CodOper).Order();

            // Position 2 keeps CAR and CYD, whose descriptions contain cargos; position 3 keeps
            // only CYD.
            Assert.Equal(["CAR", "CYD"], await codes(2, 1, "cargos", 0));
            Assert.Equal(["CYD"], await codes(3, 1, "CARGOS", 0));
            // t1 matches T10 to T19 by code but not T20, T21 or TRA, giving 10 rows that fit on
            // one page.
            Assert.Equal(10, (await codes(4, 1, "t1", 0)).Count());
            // An empty filter matches all 13 transfer rows: 11 on the first page and 2 after
            // skipping 11.
            Assert.Equal(11, (await codes(4, 1, "", 0)).Count());
            Assert.Equal(2, (await codes(4, 1, "", 11)).Count());
        }
    }
}
