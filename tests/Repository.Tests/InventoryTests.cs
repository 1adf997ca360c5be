/*
 * Tests the inventory repositories. Each test builds its own Db, seeds entity rows with Seed, gets
 * a repository by its interface through Get, calls one method, and checks either the result or the
 * rows read back through Query. The Product, Service and Batch helpers build small rows whose
 * defaults keep a row eligible unless a test overrides Activo, EsEnser or EsVenta. The listing
 * tests seed more rows than one page holds, in reverse code order. This exercises the page size,
 * the ordering by code and the total count at the same time.
 */
using Entities.SAINTEntities;
using Repository.SACODBARRepository;
using Repository.SADEPORepository;
using Repository.SAEXISRepository;
using Repository.SALOTERepository;
using Repository.SAPRODRepostiroy;
using Repository.SASERIRepository;
using Repository.SASERVRepository;

namespace Repository.Tests
{
    /// <summary>
    /// Products, services, barcodes, stock, batches, serials and warehouses.
    /// </summary>
    public class InventoryTests
    {
        /// <summary>
        /// Builds a product that listings and lookups keep, because it is active and its EsEnser is
        /// 0. Passing activo 0 or esEnser 1 makes a row the repository must skip. Descrip stays
        /// null unless given.
        /// </summary>
        private static SAPRODEntity Product(string code, string? descrip = null, short activo = 1, short esEnser = 0) =>
            new() { CodProd = code, Descrip = descrip, Activo = activo, EsEnser = esEnser };

        /// <summary>
        /// Builds an active service that is for sale. Setting activo or esVenta to 0 creates a row
        /// the service queries must leave out.
        /// </summary>
        private static SASERVEntity Service(string code, string? descrip = null, short activo = 1, short esVenta = 1) =>
            new() { CodServ = code, Descrip = descrip, Activo = activo, EsVenta = esVenta };

        /// <summary>
        /// Every batch belongs to product P1, so batch tests differ only by location, lot number
        /// and quantity.
        /// </summary>
        private static SALOTEEntity Batch(string codUbic, string nroLote, decimal cantidad) =>
            new() { CodProd = "P1", CodUbic = codUbic, NroLote = nroLote, Cantidad = cantidad };

        // Products

        [Fact]
        public async Task GetAllActiveProducts_PageOfFortyActiveProductsOrderedByCode_CountOfAllMatches()
        {
            using var db = new Db();
            // Seeds codes P41 down to P00 in reverse, so they only come out in order if the
            // repository sorts them. The {i:00} format pads to two digits, which makes string
            // order match numeric order.
            db.Seed(Enumerable.Range(0, 42).Reverse().Select(i => (object)Product($"P{i:00}")).ToArray());
            // P01X is inactive and P01Y has EsEnser set. Both sort inside the page, yet both must
            // be missing from the list and from the count.
            db.Seed(Product("P01X", activo: 0), Product("P01Y", esEnser: 1));

            // The first argument acts as a number of rows to skip, not a page number. Passing 1
            // drops P00, then forty rows are taken: P01 to P40.
            var (products, count) = await db.Get<ISAPRODRepository>().GetAllActiveProducts(1, "");

            Assert.Equal(Enumerable.Range(1, 40).Select(i => $"P{i:00}"), products!.Select(p => p.CodProd));
            // The count covers all 42 eligible products, P00 to P41, not just the forty returned.
            Assert.Equal(42, count);
        }

        [Fact]
        public async Task GetAllActiveProducts_Filter_MatchesCodeDescripBrandOrReferenceIgnoringCase()
        {
            using var db = new Db();
            // Each kept row matches through a different column: CodProd, Descrip, Marca in upper
            // case, or Refere with the text in the middle. D and E match nothing.
            db.Seed(Product("TORN-1"), Product("A", "Tornillo"), new SAPRODEntity { CodProd = "B", Marca = "TORNI", Activo = 1 },
                new SAPRODEntity { CodProd = "C", Refere = "xtornx", Activo = 1 }, Product("D", "Tuerca"), Product("E"));

            var (products, count) = await db.Get<ISAPRODRepository>().GetAllActiveProducts(0, "Torn");

            // Results are ordered by code, so TORN-1, which matches only by its code, sorts after
            // A, B and C.
            Assert.Equal(["A", "B", "C", "TORN-1"], products!.Select(p => p.CodProd));
            Assert.Equal(4, count);
        }

        [Fact]
        public void FindByCodProd_PartialCode_ReturnsAtMostTwoActiveProducts()
        {
            using var db = new Db();
            // A102 is inactive and A103 has EsEnser set, so A101 is the only eligible match for
            // A10. The three B20 products show the result is capped at two.
            db.Seed(Product("A101"), Product("A102", activo: 0), Product("A103", esEnser: 1),
                Product("B201"), Product("B202"), Product("B203"));
            var products = db.Get<ISAPRODRepository>();

            Assert.Equal("A101", Assert.Single(products.FindByCodProd("A10")).CodProd);
            Assert.Equal(2, products.FindByCodProd("B20").Count);
        }

        [Fact]
        public void FindByCodProd_NoProductCode_FallsBackToTheBarcode()
        {
            using var db = new Db();
            // The barcode row's CodAlte points at A101, whose own code does not contain 7590001.
            // Finding A101 therefore proves the lookup went through SACODBAR.
            db.Seed(Product("A101"), new SACODBAREntity { CodAlte = "7590001", CodProd = "A101" });
            var products = db.Get<ISAPRODRepository>();

            Assert.Equal("A101", Assert.Single(products.FindByCodProd("7590001")).CodProd);
            // A value that is neither a product code nor a barcode gives an empty list, not null.
            Assert.Empty(products.FindByCodProd("0000000"));
        }

        [Fact]
        public void FindByDescrip_ReturnsActiveProductsContainingTheText()
        {
            using var db = new Db();
            // B contains the text but is inactive, and C lacks the text, so only A is returned.
            db.Seed(Product("A", "Tornillo 1/4"), Product("B", "Tornillo 1/2", activo: 0), Product("C", "Tuerca"));

            Assert.Equal("A", Assert.Single(db.Get<ISAPRODRepository>().FindByDescrip("Tornillo")).CodProd);
        }

        [Fact]
        public async Task GetPricesOfProductByCodProd_ReturnsTheThreePrices()
        {
            using var db = new Db();
            // Precio1, Precio2 and Precio3 come back as a tuple in that order.
            db.Seed(new SAPRODEntity { CodProd = "A", Precio1 = 10.5m, Precio2 = 9m, Precio3 = 8.25m });

            Assert.Equal((10.5m, 9m, 8.25m), await db.Get<ISAPRODRepository>().GetPricesOfProductByCodProd("A"));
            // An unknown code yields three zeros instead of throwing.
            Assert.Equal((0m, 0m, 0m), await db.Get<ISAPRODRepository>().GetPricesOfProductByCodProd("Z"));
        }

        [Fact]
        public async Task SumCommittedAmmount_AddsToCompro_AndIgnoresAnUnknownProduct()
        {
            using var db = new Db();
            db.Seed(new SAPRODEntity { CodProd = "A", Compro = 2m });
            var products = db.Get<ISAPRODRepository>();

            // Compro is added to, not replaced: 2 + 3.5 = 5.5.
            await products.SumCommittedAmmount("A", 3.5m);
            // An unknown product must neither throw nor create a row. The Single call below would
            // fail if a second SAPROD row appeared.
            await products.SumCommittedAmmount("Z", 1m);

            Assert.Equal(5.5m, db.Query(c => c.SAPROD.Single().Compro));
        }

        // Services

        [Fact]
        public async Task GetAllActiveServices_PageOfThirtyActiveSaleServicesOrderedByCode_CountOfAllMatches()
        {
            using var db = new Db();
            // Thirty-two services, S31 down to S00, seeded in reverse. Services use thirty rows
            // per page, against forty for products.
            db.Seed(Enumerable.Range(0, 32).Reverse().Select(i => (object)Service($"S{i:00}")).ToArray());
            // S01X is inactive and S01Y is not for sale, so both fall inside the range but must be
            // excluded.
            db.Seed(Service("S01X", activo: 0), Service("S01Y", esVenta: 0));

            // Skips one row (S00) and takes thirty, giving S01 to S30.
            var (services, count) = await db.Get<ISASERVRepository>().GetAllActiveServices(1, "");

            Assert.Equal(Enumerable.Range(1, 30).Select(i => $"S{i:00}"), services.Select(s => s.CodServ));
            Assert.Equal(32, count);
        }

        [Fact]
        public async Task GetAllActiveServices_Filter_MatchesCodeOrAnyDescriptionIgnoringCase()
        {
            using var db = new Db();
            // The kept rows match through CodServ, Descrip, Descrip2 in upper case, and Descrip3
            // as part of a longer word. D and E do not match.
            db.Seed(Service("FLETE"), Service("A", "Flete local"), new SASERVEntity { CodServ = "B", Descrip2 = "xFLETEx", Activo = 1, EsVenta = 1 },
                new SASERVEntity { CodServ = "C", Descrip3 = "fletes", Activo = 1, EsVenta = 1 }, Service("D", "Mano de obra"), Service("E"));

            var (services, count) = await db.Get<ISASERVRepository>().GetAllActiveServices(0, "flete");

            // Ordered by code, so FLETE, which matches only by its code, comes after A, B and C.
            Assert.Equal(["A", "B", "C", "FLETE"], services.Select(s => s.CodServ));
            Assert.Equal(4, count);
        }

        [Fact]
        public void FindByCodServ_PartialCode_ReturnsAtMostTwoActiveSaleServices()
        {
            using var db = new Db();
            // A102 is inactive and A103 is not for sale, leaving A101 alone for A10. The three B20
            // services show the two-row cap.
            db.Seed(Service("A101"), Service("A102", activo: 0), Service("A103", esVenta: 0),
                Service("B201"), Service("B202"), Service("B203"));
            var services = db.Get<ISASERVRepository>();

            Assert.Equal("A101", Assert.Single(services.FindByCodServ("A10")).CodServ);
            Assert.Equal(2, services.FindByCodServ("B20").Count);
        }

        [Fact]
        public void FindByDescrip_ReturnsActiveSaleServicesContainingTheText()
        {
            using var db = new Db();
            // B has the text but is not for sale, and C lacks it.
            db.Seed(Service("A", "Flete local"), Service("B", "Flete nacional", esVenta: 0), Service("C", "Mano de obra"));

            Assert.Equal("A", Assert.Single(db.Get<ISASERVRepository>().FindByDescrip("Flete")).CodServ);
        }

        // Barcodes

        [Fact]
        public void SearchAllCodBarsByCodProd_ReturnsEveryBarcodeOfTheProduct()
        {
            using var db = new Db();
            // Code 333 belongs to product B and must be left out.
            db.Seed(new SACODBAREntity { CodAlte = "111", CodProd = "A" }, new SACODBAREntity { CodAlte = "222", CodProd = "A" },
                new SACODBAREntity { CodAlte = "333", CodProd = "B" });

            // Order() sorts the codes so the check does not depend on the order the repository
            // returns them.
            Assert.Equal(["111", "222"], db.Get<ISACODBARRepository>().SearchAllCodBarsByCodProd("A").Order());
        }

        // Stock

        [Fact]
        public void GetCurrentExistence_IsOnHandMinusCommitted_OrZeroWithoutARow()
        {
            using var db = new Db();
            // A second row for the same product at 02 shows the lookup is per location.
            db.Seed(new SAEXISEntity { CodProd = "A", CodUbic = "01", Existen = 10m, CantCom = 3m },
                new SAEXISEntity { CodProd = "A", CodUbic = "02", Existen = 50m });
            var stock = db.Get<ISAEXISRepository>();

            // 10 on hand minus 3 committed gives 7.
            Assert.Equal(7m, stock.GetCurrentExistence("A", "01"));
            // There is no row for A at 03, so the result is 0 rather than an exception.
            Assert.Equal(0m, stock.GetCurrentExistence("A", "03"));
        }

        [Fact]
        public void GetCurrentExistenceUnd_IsUnitsOnHandMinusUnitsCommitted()
        {
            using var db = new Db();
            // Only the unit columns count here. ExUnidad 24 minus UnidCom 4 gives 20, whereas
            // Existen minus CantCom would give 7.
            db.Seed(new SAEXISEntity { CodProd = "A", CodUbic = "01", Existen = 10m, CantCom = 3m, ExUnidad = 24m, UnidCom = 4m });

            Assert.Equal(20m, db.Get<ISAEXISRepository>().GetCurrentExistenceUnd("A", "01"));
        }

        [Fact]
        public async Task ModifyCommittedAmount_AddsToPedidoAndToTheStockRowCommitted()
        {
            using var db = new Db();
            // Pedido on the product and CantCom on the stock row both start above zero, which
            // shows the amount is added rather than assigned.
            db.Seed(new SAPRODEntity { CodProd = "A", Pedido = 1m },
                new SAEXISEntity { CodProd = "A", CodUbic = "01", Existen = 10m, CantCom = 2m });

            await db.Get<ISAEXISRepository>().ModifyCommittedAmount("A", 3m, "01");

            // The product's Pedido goes from 1 to 4 (1 + 3).
            Assert.Equal(4m, db.Query(c => c.SAPROD.Single().Pedido));
            // The stock row's CantCom goes from 2 to 5 (2 + 3).
            Assert.Equal(5m, db.Query(c => c.SAEXIS.Single().CantCom));
        }

        [Fact]
        public async Task ModifyCommittedAmount_NoStockRowYet_AddsOneWithOnlyTheCommitted()
        {
            using var db = new Db();
            // Only the product exists, so the stock row for location 01 has to be created.
            db.Seed(new SAPRODEntity { CodProd = "A" });

            await db.Get<ISAEXISRepository>().ModifyCommittedAmount("A", 3m, "01");

            var row = db.Query(c => c.SAEXIS.Single());
            // The created row has CodSucu "00000", CantCom 3 and Existen 0. Pedido below also
            // receives the 3.
            Assert.Equal(("A", "01", "00000", 3m, 0m), (row.CodProd, row.CodUbic, row.CodSucu, row.CantCom, row.Existen));
            Assert.Equal(3m, db.Query(c => c.SAPROD.Single().Pedido));
        }

        // Batches

        [Fact]
        public async Task GetBatchListByCodProdAndCodUbic_ListsOnlyBatchesWithStock()
        {
            using var db = new Db();
            // L2 at 01 has zero quantity and L3 is at 02, so only L1 qualifies.
            db.Seed(Batch("01", "L1", 5m), Batch("01", "L2", 0m), Batch("02", "L3", 5m));

            var batches = await db.Get<ISALOTERepository>().GetBatchListByCodProdAndCodUbic("P1", "01");

            Assert.Equal("L1", Assert.Single(batches).NroLote);
        }

        [Fact]
        public async Task FindBatchByNroLoteAndCodUbic_ReturnsTheBatchAtThatLocation()
        {
            using var db = new Db();
            // The same lot at two locations with different quantities. Getting 7 proves the
            // location is part of the match.
            db.Seed(Batch("01", "L1", 5m), Batch("02", "L1", 7m));

            var batch = await db.Get<ISALOTERepository>().FindBatchByNroLoteAndCodUbic("P1", "02", "L1");

            Assert.Equal(7m, batch.Cantidad);
        }

        [Fact]
        public async Task TransferBranchsExistence_ToALocationWithTheBatch_MovesTheQuantity_AndAFailedTransferWritesNothing()
        {
            using var db = new Db();
            // L1 exists at both 01 and 02. L2 exists only at 02, so a transfer of L2 out of 01 has
            // no source batch.
            db.Seed(Batch("01", "L1", 5m), Batch("02", "L1", 1m), Batch("02", "L2", 5m));
            var batches = db.Get<ISALOTERepository>();

            // Moves 2 of L1: location 01 goes from 5 to 3 and location 02 from 1 to 3.
            await batches.TransferBranchsExistence("P1", 2m, "01", "02", "L1");
            // Expected to throw because 01 holds no L2. The final check shows L2 at 02 is still 5
            // and no row was added.
            await Assert.ThrowsAnyAsync<Exception>(() => batches.TransferBranchsExistence("P1", 3m, "01", "02", "L2"));

            // AsEnumerable switches to in-memory LINQ before the tuple projection, so the Select
            // is not translated by the database provider.
            Assert.Equal([("01", "L1", 3m), ("02", "L1", 3m), ("02", "L2", 5m)],
                db.Query(c => c.SALOTE.OrderBy(b => b.CodUbic).ThenBy(b => b.NroLote).AsEnumerable().Select(b => (b.CodUbic, b.NroLote, b.Cantidad)).ToList()));
        }

        [Fact]
        public async Task TransferBranchsExistence_ToALocationWithoutTheBatch_AddsItWithTheSourceCostDatesAndPrices()
        {
            using var db = new Db();
            var expires = new DateTime(2027, 1, 31);
            // The source batch carries cost, dates and prices that the batch created at 02 is
            // expected to copy.
            db.Seed(new SALOTEEntity
            {
                CodProd = "P1", CodUbic = "01", NroLote = "L1", Cantidad = 5m, CantidadU = 9m, Costo = 4m,
                FechaE = new DateTime(2025, 1, 31), FechaV = expires, Precio1 = 10m, Precio3 = 8m, PrecioU2 = 1.5m,
            });

            // Location 02 has no L1, so the transfer has to add the batch there.
            await db.Get<ISALOTERepository>().TransferBranchsExistence("P1", 2m, "01", "02", "L1");

            // 5 minus 2 leaves 3 at the source.
            Assert.Equal(3m, db.Query(c => c.SALOTE.Single(b => b.CodUbic == "01").Cantidad));
            var added = db.Query(c => c.SALOTE.Single(b => b.CodUbic == "02"));
            // The new batch gets the 2 moved and CantidadU 0, not the source's 9. It also gets
            // CodSucu "00000" and copies of Costo, FechaV, Precio1, Precio3 and PrecioU2.
            Assert.Equal((2m, 0m, "00000", 4m, expires, 10m, 8m, 1.5m),
                (added.Cantidad, added.CantidadU, added.CodSucu, added.Costo, added.FechaV, added.Precio1, added.Precio3, added.PrecioU2));
        }

        [Fact]
        public async Task DischargeBranchsExistence_SubtractsFromTheBatchAtThatLocation()
        {
            using var db = new Db();
            db.Seed(Batch("01", "L1", 5m), Batch("02", "L1", 5m));

            // Only the batch at 01 drops from 5 to 3. The same lot at 02 keeps its 5.
            await db.Get<ISALOTERepository>().DischargeBranchsExistence("P1", 2m, "01", "L1");

            Assert.Equal([3m, 5m], db.Query(c => c.SALOTE.OrderBy(b => b.CodUbic).Select(b => b.Cantidad).ToList()));
        }

        // Serials

        [Fact]
        public async Task GetAllSeialsByCodProdAndCodUbic_ListsTheSerialsOfTheProductAtThatLocation()
        {
            using var db = new Db();
            // Only S1 matches both product A and location 01. S2 is at another location and S3
            // belongs to another product.
            db.Seed(new SASERIEntity { CodProd = "A", NroSerial = "S1", CodUbic = "01" },
                new SASERIEntity { CodProd = "A", NroSerial = "S2", CodUbic = "02" },
                new SASERIEntity { CodProd = "B", NroSerial = "S3", CodUbic = "01" });

            var serials = await db.Get<ISASERIRepository>().GetAllSeialsByCodProdAndCodUbic("A", "01");

            Assert.Equal("S1", Assert.Single(serials).NroSerial);
        }

        [Fact]
        public async Task AddSerial_StoresTheSerialAtTheLocation()
        {
            using var db = new Db();

            // Starts from an empty SASERI table. The stored serial gets CodSucu "00000" along with
            // the given product, serial and location.
            await db.Get<ISASERIRepository>().AddSerial("A", "S1", "01");

            var serial = db.Query(c => c.SASERI.Single());
            Assert.Equal(("A", "S1", "01", "00000"), (serial.CodProd, serial.NroSerial, serial.CodUbic, serial.CodSucu));
        }

        [Fact]
        public async Task RemoveSerial_DeletesOnlyThatSerialAtThatLocation()
        {
            using var db = new Db();
            // The same serial at two locations, so removal must match on the location too.
            db.Seed(new SASERIEntity { CodProd = "A", NroSerial = "S1", CodUbic = "01" },
                new SASERIEntity { CodProd = "A", NroSerial = "S1", CodUbic = "02" });

            await db.Get<ISASERIRepository>().RemoveSerial("A", "S1", "01");

            Assert.Equal("02", db.Query(c => c.SASERI.Single()).CodUbic);
        }

        [Fact]
        public async Task TransferSerials_MovesTheSerialToTheOtherLocation()
        {
            using var db = new Db();
            db.Seed(new SASERIEntity { CodProd = "A", NroSerial = "S1", CodUbic = "01", CodSucu = "00000" });

            // The single row is moved from 01 to 02 rather than a second row being added, as the
            // Single call below requires.
            await db.Get<ISASERIRepository>().TransferSerials("A", "S1", "01", "02");

            var serial = db.Query(c => c.SASERI.Single());
            Assert.Equal(("S1", "02"), (serial.NroSerial, serial.CodUbic));
        }

        [Fact]
        public async Task RemoveAndTransferSerials_UnknownSerial_ThrowAndAddNothing()
        {
            using var db = new Db();
            db.Seed(new SASERIEntity { CodProd = "A", NroSerial = "S1", CodUbic = "01" });
            var serials = db.Get<ISASERIRepository>();

            // S9 does not exist, so removal is expected to throw.
            await Assert.ThrowsAnyAsync<Exception>(() => serials.RemoveSerial("A", "S9", "01"));
            // S1 is not at 02, so the transfer has nothing to move and is expected to throw.
            await Assert.ThrowsAnyAsync<Exception>(() => serials.TransferSerials("A", "S1", "02", "03"));
            Assert.Equal("01", db.Query(c => c.SASERI.Single()).CodUbic);

            // A failed second save leaves the serial where it was.
            db.Seed(new SASERIEntity { CodProd = "A", NroSerial = "S1", CodUbic = "02" });
            // With S1 already present at 02, the same move that succeeds in TransferSerials is
            // expected to throw here.
            await Assert.ThrowsAnyAsync<Exception>(() => serials.TransferSerials("A", "S1", "01", "02"));
            // Both rows remain, one at each location, so the failed call removed nothing and moved
            // nothing.
            Assert.Equal(["01", "02"], db.Query(c => c.SASERI.Select(e => e.CodUbic).OrderBy(e => e).ToList()));
        }

        // Warehouses

        [Fact]
        public async Task GetAllActiveWarehouses_PageOfThirtyActiveWarehousesOrderedByCode_CountOfAllMatches()
        {
            using var db = new Db();
            // Thirty-two active warehouses, D31 down to D00, seeded in reverse.
            db.Seed(Enumerable.Range(0, 32).Reverse().Select(i => (object)new SADEPOEntity { CodUbic = $"D{i:00}", Activo = 1 }).ToArray());
            // D01X sorts inside the page but is inactive, so it is excluded from both the list and
            // the count.
            db.Seed(new SADEPOEntity { CodUbic = "D01X", Activo = 0 });

            // Skips one row (D00) and takes thirty, giving D01 to D30.
            var (warehouses, count) = await db.Get<ISADEPORepository>().GetAllActiveWarehouses(1, "");

            Assert.Equal(Enumerable.Range(1, 30).Select(i => $"D{i:00}"), warehouses.Select(w => w.CodUbic));
            Assert.Equal(32, count);
        }

        [Fact]
        public async Task GetAllActiveWarehouses_Filter_MatchesCodeOrDescripIgnoringCase()
        {
            using var db = new Db();
            // CENTRAL matches by code and A matches by description with different case. B and C
            // match nothing.
            db.Seed(new SADEPOEntity { CodUbic = "CENTRAL", Activo = 1 }, new SADEPOEntity { CodUbic = "A", Descrip = "Almacen central", Activo = 1 },
                new SADEPOEntity { CodUbic = "B", Descrip = "Tienda", Activo = 1 }, new SADEPOEntity { CodUbic = "C", Activo = 1 });

            var (warehouses, count) = await db.Get<ISADEPORepository>().GetAllActiveWarehouses(0, "Central");

            // Ordered by code, so A comes before CENTRAL.
            Assert.Equal(["A", "CENTRAL"], warehouses.Select(w => w.CodUbic));
            Assert.Equal(2, count);
        }

        [Fact]
        public async Task SearchByCodDepo_FindsAnActiveWarehouse_ButNotAnInactiveOne()
        {
            using var db = new Db();
            db.Seed(new SADEPOEntity { CodUbic = "01", Activo = 1 }, new SADEPOEntity { CodUbic = "02", Activo = 0 });
            var warehouses = db.Get<ISADEPORepository>();

            var (found, foundOk, _) = await warehouses.SearchByCodDepo("01");
            // The inactive warehouse 02 comes back as null, yet with the flag true and an empty
            // message. Callers must check the entity itself, not only the flag.
            var (inactive, inactiveOk, message) = await warehouses.SearchByCodDepo("02");

            Assert.Equal("01", found!.CodUbic);
            Assert.True(foundOk);
            Assert.Null(inactive);
            Assert.True(inactiveOk);
            Assert.Equal("", message);
        }
    }
}
