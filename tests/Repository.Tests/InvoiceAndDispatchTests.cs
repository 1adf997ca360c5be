/*
 * Tests the invoice, covenant and dispatch repositories, with a fresh Db for each test. Invoice
 * builds a header with two lines and one serial. Item and Dispatch build dispatch documents whose
 * items carry invoiced and dispatched quantities per location, and whose serials are flagged 0 or
 * 1. Results are read back through Reload, which loads items with their serials, and History,
 * which lists log rows by ID. The update tests load a document with
 * GetDocumentsByInvoiceNumberAndCodUbic, set ToDispatch on its items, then pass it to
 * UpdateDispatchDocument.
 */
using Entities.APPEntities;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DispatchRepository;
using Repository.SACONVRepository;
using Repository.SAFACTRepository;

namespace Repository.Tests
{
    public class InvoiceAndDispatchTests
    {
        /// <summary>
        /// The lines and the serial leave CodSucu, TipoFac and NumeroD unset. The insert test
        /// expects the repository to fill them in from the header.
        /// </summary>
        private static SAFACTEntity Invoice(string tipoFac, string numeroD) => new()
        {
            CodSucu = "00000", TipoFac = tipoFac, NumeroD = numeroD, CodClie = "C1",
            InvoiceItems = [new() { NroLinea = 1, CodItem = "P1" }, new() { NroLinea = 2, CodItem = "P2" }],
            Serials = [new() { NroLinea = 1, NroSerial = "SN1" }],
        };

        /// <summary>
        /// The item code is built from the location, so CodUbic 01 gives P-01. Each serial tuple
        /// pairs a serial number with its Dispatched flag.
        /// </summary>
        private static DispatchItemsEntity Item(string codUbic, decimal invoiced, decimal dispatched, params (string serial, short dispatched)[] serials) => new()
        {
            CodItem = "P-" + codUbic, CodUbic = codUbic, Invoiced = invoiced, Dispatched = dispatched,
            Serials = serials.Select(s => new DispatchItemSerials { Serial = s.serial, Dispatched = s.dispatched }).ToList(),
        };

        /// <summary>
        /// The status enum is stored as a short in State.
        /// </summary>
        private static DispatchEntity Dispatch(string numeroD, DispatchStatus state, DateTime fechaE, params DispatchItemsEntity[] items) => new()
        {
            NumeroD = numeroD, State = (short)state, FechaE = fechaE, CodClie = "J-000", DescripClie = "Cliente", Items = items,
        };

        /// <summary>
        /// Ordered by ID so that assertions compare the log rows in a fixed order.
        /// </summary>
        private static List<DispatchHistoryEntity> History(Db db) => db.Query(c => c.RPDispatchHistory.OrderBy(h => h.ID).ToList());

        /// <summary>
        /// Includes items and their serials so a test can check nested quantities and flags after a
        /// repository call.
        /// </summary>
        private static DispatchEntity Reload(Db db, int id) =>
            db.Query(c => c.RPDispatch.Include(e => e.Items).ThenInclude(i => i.Serials).Single(e => e.ID == id));

        [Fact]
        public async Task InsertNewInvoiceFile_SavesTheLinesKeyedToTheHeader()
        {
            using var db = new Db();
            var invoice = Invoice("E", "T-1");
            // One line is keyed to a different number, yet it must be saved under T-1. This shows
            // the header's keys override the line's.
            invoice.InvoiceItems.First().NumeroD = "OTHER";

            var result = await db.Get<ISAFACTRepository>().InsertNewInvoiceFile(invoice);

            // Success is reported as true with an empty message.
            Assert.Equal((true, ""), result);
            var (items, serials) = db.Query(c => (c.SAITEMFAC.ToList(), c.SASEPRFAC.ToList()));
            Assert.Equal(2, items.Count);
            Assert.All(items, i => Assert.Equal(("00000", "E", "T-1"), (i.CodSucu, i.TipoFac, i.NumeroD)));
            Assert.Equal(("00000", "E", "T-1", "SN1"), (serials.Single().CodSucu, serials.Single().TipoFac, serials.Single().NumeroD, serials.Single().NroSerial));
        }

        [Fact]
        public async Task InsertNewInvoiceFile_ExistingInvoice_ReportsFalseAndAddsNoLines()
        {
            using var db = new Db();
            db.Seed(Invoice("E", "T-1"));
            var again = Invoice("E", "T-1");
            // A third line is added to the duplicate, so any line saved by mistake would push the
            // count above two.
            again.InvoiceItems.Add(new SAITEMFACEntity { NroLinea = 3 });

            var (success, message) = await db.Get<ISAFACTRepository>().InsertNewInvoiceFile(again);

            Assert.False(success);
            Assert.NotEmpty(message);
            Assert.Equal(2, db.Query(c => c.SAITEMFAC.Count()));
        }

        [Fact]
        public void GetDocumentsByDocumentTypeAndInvoiceNumber_ReturnsTheDocumentOfTheGivenTypeWithItsLines_NullOtherwise()
        {
            using var db = new Db();
            // The same number T-1 under type B with three lines, so the lookup must match on type
            // as well as number.
            var otherType = Invoice("B", "T-1");
            otherType.InvoiceItems.Add(new SAITEMFACEntity { NroLinea = 3 });
            db.Seed(Invoice("E", "T-1"), otherType);
            var invoices = db.Get<ISAFACTRepository>();

            var found = invoices.GetDocumentsByDocumentTypeAndInvoiceNumber("E", "T-1");
            Assert.Equal(("E", "C1"), (found.TipoFac, found.CodClie));
            Assert.Equal(["P1", "P2"], found.InvoiceItems.Select(i => i.CodItem).OrderBy(c => c));
            Assert.Equal("SN1", found.Serials.Single().NroSerial);

            var other = invoices.GetDocumentsByDocumentTypeAndInvoiceNumber("B", "T-1");
            Assert.Equal(("B", 3), (other.TipoFac, other.InvoiceItems.Count));
            // An unknown type and an unknown number each give null.
            Assert.Null(invoices.GetDocumentsByDocumentTypeAndInvoiceNumber("A", "T-1"));
            Assert.Null(invoices.GetDocumentsByDocumentTypeAndInvoiceNumber("E", "T-2"));
        }

        [Fact]
        public async Task DeleteInvoiceFile_RemovesTheInvoiceItemsAndSerials_AndSucceedsWhenMissing()
        {
            using var db = new Db();
            db.Seed(Invoice("E", "T-1"), Invoice("E", "T-2"));
            var invoices = db.Get<ISAFACTRepository>();

            Assert.Equal((true, ""), await invoices.DeleteInvoiceFile("T-1", "E"));
            // Deleting an invoice that does not exist also reports true with an empty message.
            Assert.Equal((true, ""), await invoices.DeleteInvoiceFile("T-9", "E"));

            // T-2's header, lines and serial all remain, so the delete touches only T-1's rows.
            Assert.Equal(["T-2"], db.Query(c => c.SAFACT.Select(e => e.NumeroD).ToList()));
            Assert.Equal(["T-2"], db.Query(c => c.SAITEMFAC.Select(e => e.NumeroD).Distinct().ToList()));
            Assert.Equal(["T-2"], db.Query(c => c.SASEPRFAC.Select(e => e.NumeroD).ToList()));
        }

        [Fact]
        public async Task SearchCovenantByCodConv_ActiveInItsDateRange_ComesWithItsItems()
        {
            using var db = new Db();
            // Active, and valid from a day before now to a day after.
            db.Seed(new SACONVEntity
            {
                CodConv = "CV1", Activo = 1, FechaE = DateTime.Now.AddDays(-1), FechaV = DateTime.Now.AddDays(1),
                Items = [new() { CodItem = "P1" }, new() { CodItem = "P2" }],
            });

            var (covenant, success, _) = await db.Get<ISACONVRepository>().SearchCovenantByCodConv("CV1");

            Assert.True(success);
            Assert.Equal(["P1", "P2"], covenant.Items.Select(i => i.CodItem).OrderBy(c => c));
        }

        [Fact]
        public async Task SearchCovenantByCodConv_InactiveExpiredOrNotYetValid_ReturnsNullWithSuccess()
        {
            using var db = new Db();
            // OFF is within its dates but inactive, OLD has already expired, and NEW only starts
            // tomorrow.
            db.Seed(
                new SACONVEntity { CodConv = "OFF", Activo = 0, FechaE = DateTime.Now.AddDays(-1), FechaV = DateTime.Now.AddDays(1) },
                new SACONVEntity { CodConv = "OLD", Activo = 1, FechaE = DateTime.Now.AddDays(-10), FechaV = DateTime.Now.AddDays(-1) },
                new SACONVEntity { CodConv = "NEW", Activo = 1, FechaE = DateTime.Now.AddDays(1), FechaV = DateTime.Now.AddDays(10) });
            var covenants = db.Get<ISACONVRepository>();

            // NONE does not exist. Like the other three codes, it gives success with a null
            // covenant rather than a failure.
            foreach (var code in new[] { "OFF", "OLD", "NEW", "NONE" })
            {
                var (covenant, success, _) = await covenants.SearchCovenantByCodConv(code);
                Assert.True(success);
                Assert.Null(covenant);
            }
        }

        [Fact]
        public void GetAllDocumentsByFilterAndCodUbic_SelectsByStateLocationAndDates()
        {
            using var db = new Db();
            var day = new DateTime(2024, 3, 10);
            // A-1 is pending with items at 01 and 02, where S1 is dispatched and S2 is not. A-2,
            // A-3 and A-4 are complete, cancelled and complete, but A-4 has only 1 of 3 dispatched
            // at 01. B-5 has items only at 02. A-6 is pending but twenty days old.
            db.Seed(
                Dispatch("A-1", DispatchStatus.PENDIENTE, day.AddHours(15), Item("01", 5, 2, ("S1", 1), ("S2", 0)), Item("02", 1, 0)),
                Dispatch("A-2", DispatchStatus.COMPLETO, day.AddDays(-1), Item("01", 3, 3)),
                Dispatch("A-3", DispatchStatus.ANULADO, day.AddDays(-2), Item("01", 1, 0)),
                Dispatch("A-4", DispatchStatus.COMPLETO, day.AddDays(-3), Item("01", 3, 1)),
                Dispatch("B-5", DispatchStatus.PENDIENTE, day, Item("02", 1, 0)),
                Dispatch("A-6", DispatchStatus.PENDIENTE, day.AddDays(-20), Item("01", 1, 0)));
            var dispatches = db.Get<IDispatchRepository>();
            // Local helper that returns the document numbers for location 01, with no rows skipped
            // and an empty filter.
            string[] List(bool pendings, bool complete, bool cancelled, DateTime from, DateTime to) =>
                dispatches.GetAllDocumentsByFilterAndCodUbic(0, "", "01", pendings, complete, cancelled, from, to).Item1.Select(e => e.NumeroD!).ToArray();

            // A null filter still returns the pending A-1.
            var (pending, count) = dispatches.GetAllDocumentsByFilterAndCodUbic(0, null!, "01", true, false, false, day.AddDays(-5), day);
            Assert.Equal(1, count);
            // The listed document carries only its item at 01, and of that item's serials only S2,
            // the one not yet dispatched.
            var item = pending.Single().Items.Single();
            Assert.Equal("01", item.CodUbic);
            Assert.Equal("S2", item.Serials.Single().Serial);

            // A-4 is COMPLETO but this location's items are not all dispatched.
            Assert.Equal(["A-2"], List(false, true, false, day.AddDays(-5), day));
            Assert.Equal(["A-3"], List(false, false, true, day.AddDays(-5), day));
            // Documents come newest first. A-4, B-5 (nothing at 01) and A-6 (older than the range)
            // are left out.
            Assert.Equal(["A-1", "A-2", "A-3"], List(true, true, true, day.AddDays(-5), day));
            // A one-day range still includes A-1, stamped fifteen hours into that day, so the
            // upper bound covers the whole day.
            Assert.Equal(["A-1"], List(true, true, true, day, day));
            // A range from two days back to one day back keeps A-2 and A-3, again newest first.
            Assert.Equal(["A-2", "A-3"], List(true, true, true, day.AddDays(-2), day.AddDays(-1)));
            // With no state selected the list is empty, even over a wide date range.
            Assert.Empty(List(false, false, false, day.AddDays(-30), day));
        }

        [Fact]
        public void GetAllDocumentsByFilterAndCodUbic_MatchesNumberClientOrNameIgnoringCase_FortyAPage_CountOfAllMatches()
        {
            using var db = new Db();
            var day = new DateTime(2024, 3, 10);
            // Forty-one pending documents, N-01 to N-41, one minute apart and all at location 01.
            db.Seed(Enumerable.Range(1, 41).Select(i => Dispatch($"N-{i:00}", DispatchStatus.PENDIENTE, day.AddMinutes(i), Item("01", 1, 0))).ToArray());
            // X-1 matches only by client code and X-2 only by client name. Neither sets State, yet
            // both are expected under the pending filter.
            db.Seed(
                new DispatchEntity { NumeroD = "X-1", FechaE = day, CodClie = "J-123", Items = [Item("01", 1, 0)] },
                new DispatchEntity { NumeroD = "X-2", FechaE = day, DescripClie = "Ferreteria Sur", Items = [Item("01", 1, 0)] });
            var dispatches = db.Get<IDispatchRepository>();
            string[] Find(string filter) =>
                dispatches.GetAllDocumentsByFilterAndCodUbic(0, filter, "01", true, false, false, day, day).Item1.Select(e => e.NumeroD!).ToArray();

            // A lower-case filter matches the number N-07.
            Assert.Equal(["N-07"], Find("n-07"));
            // j-12 matches client code J-123 ignoring case, and FERRET matches the client name.
            Assert.Equal(["X-1"], Find("j-12"));
            Assert.Equal(["X-2"], Find("FERRET"));

            // All forty-one N- documents are counted, though only forty are returned.
            var (first, count) = dispatches.GetAllDocumentsByFilterAndCodUbic(0, "n-", "01", true, false, false, day, day);
            Assert.Equal(41, count);
            // Newest first, so N-41, the latest by minutes, leads.
            Assert.Equal("N-41", first.First().NumeroD);
            // Skipping 40 rows leaves only the oldest document, N-01.
            Assert.Equal(["N-01"], dispatches.GetAllDocumentsByFilterAndCodUbic(40, "n-", "01", true, false, false, day, day).Item1.Select(e => e.NumeroD));
        }

        [Fact]
        public void GetDocumentsByInvoiceNumberAndCodUbic_LoadsEveryItemAndSerial_NullWhenNotAtTheLocation()
        {
            using var db = new Db();
            db.Seed(Dispatch("A-1", DispatchStatus.PENDIENTE, DateTime.Today, Item("01", 2, 1, ("S1", 1), ("S2", 0)), Item("02", 1, 0)));
            var dispatches = db.Get<IDispatchRepository>();

            // Looking up by location 02 still loads the items of both locations, and every serial
            // of the 01 item.
            var found = dispatches.GetDocumentsByInvoiceNumberAndCodUbic("A-1", "02");
            Assert.Equal(["01", "02"], found.Items.Select(i => i.CodUbic).OrderBy(c => c));
            Assert.Equal(2, found.Items.Single(i => i.CodUbic == "01").Serials.Count);

            // A document with no item at 03 gives null, as does an unknown number.
            Assert.Null(dispatches.GetDocumentsByInvoiceNumberAndCodUbic("A-1", "03"));
            Assert.Null(dispatches.GetDocumentsByInvoiceNumberAndCodUbic("A-9", "01"));
        }

        [Fact]
        public async Task UpdateDispatchDocument_AddsQuantities_FlagsSerials_AndLogsEach()
        {
            using var db = new Db();
            var seeded = Dispatch("A-1", DispatchStatus.PENDIENTE, DateTime.Today, Item("01", 2, 0, ("S1", 0), ("S2", 0)), Item("01", 5, 1), Item("01", 4, 0));
            db.Seed(seeded);
            var dispatches = db.Get<IDispatchRepository>();
            var document = dispatches.GetDocumentsByInvoiceNumberAndCodUbic("A-1", "01");
            // Items are picked by position, which assumes the loaded order matches the seeded
            // order checked by ID below.
            var (serialItem, plainItem, untouched) = (document.Items.ElementAt(0), document.Items.ElementAt(1), document.Items.ElementAt(2));
            // ToDispatch is the amount added in this call. 0+1, 1+3 and 0+0 give the expected 1, 4
            // and 0.
            serialItem.ToDispatch = 1;
            // A serial is flagged as dispatched by setting Dispatched on the loaded copy.
            serialItem.Serials.First(s => s.Serial == "S2").Dispatched = 1;
            plainItem.ToDispatch = 3;
            untouched.ToDispatch = 0;

            Assert.Equal((true, ""), await dispatches.UpdateDispatchDocument(document, "USR", "EST"));

            var saved = Reload(db, seeded.ID);
            Assert.Equal([1m, 4m, 0m], saved.Items.OrderBy(i => i.ID).Select(i => i.Dispatched));
            Assert.Equal(["S2"], saved.Items.SelectMany(i => i.Serials).Where(s => s.Dispatched == 1).Select(s => s.Serial));
            // Every item is still short of its invoiced amount (1 of 2, 4 of 5, 0 of 4), so the
            // document stays pending.
            Assert.Equal((short)DispatchStatus.PENDIENTE, saved.State);
            var history = History(db);
            // The serial item logs S2 with 1, the plain item logs a null serial with 3, and the
            // untouched item logs nothing.
            Assert.Equal([("S2", 1m), (null, 3m)], history.Select(h => (h.Serial, h.Dispatched)));
            // Every row copies the document number, client and location, plus the last two
            // arguments as CodUsua and CodEsta.
            Assert.All(history, h => Assert.Equal(("A-1", "J-000", "01", "USR", "EST"), (h.NumeroD, h.CodClie, h.CodUbic, h.CodUsua, h.CodEsta)));
        }

        [Fact]
        public async Task UpdateDispatchDocument_IsCompleteOnlyWhenEveryLocationIsDispatched()
        {
            using var db = new Db();
            var seeded = Dispatch("A-1", DispatchStatus.PENDIENTE, DateTime.Today, Item("01", 2, 0), Item("02", 3, 0));
            db.Seed(seeded);
            var dispatches = db.Get<IDispatchRepository>();
            // Local helper that loads the document for one location, sets that item's ToDispatch
            // to its full invoiced amount, saves, and returns the stored State.
            async Task<short> DispatchAll(string codUbic)
            {
                var document = dispatches.GetDocumentsByInvoiceNumberAndCodUbic("A-1", codUbic);
                var item = document.Items.Single(i => i.CodUbic == codUbic);
                item.ToDispatch = item.Invoiced;
                Assert.True((await dispatches.UpdateDispatchDocument(document, "USR", "EST")).Item1);
                return Reload(db, seeded.ID).State;
            }

            // After dispatching 01 only, the item at 02 is still open, so the state stays pending.
            Assert.Equal((short)DispatchStatus.PENDIENTE, await DispatchAll("01"));
            // Dispatching 02 completes every item, and the state becomes COMPLETO.
            Assert.Equal((short)DispatchStatus.COMPLETO, await DispatchAll("02"));
        }

        [Fact]
        public async Task UpdateDispatchDocument_UnknownDocumentOrItem_ReportsFalseAndKeepsNothing()
        {
            using var db = new Db();
            var seeded = Dispatch("A-1", DispatchStatus.PENDIENTE, DateTime.Today, Item("01", 2, 0), Item("01", 2, 0));
            db.Seed(seeded);
            var dispatches = db.Get<IDispatchRepository>();
            var document = dispatches.GetDocumentsByInvoiceNumberAndCodUbic("A-1", "01");
            document.Items.First().ToDispatch = 2;
            document.Items.Last().ToDispatch = 1;
            // The first item is valid, but the second now points at an ID that does not exist.
            document.Items.Last().ID = 999;

            var (success, message) = await dispatches.UpdateDispatchDocument(document, "USR", "EST");
            Assert.False(success);
            Assert.NotEmpty(message);
            // The valid first item's 2 was not kept and no history was written, so the update is
            // all or nothing.
            Assert.All(Reload(db, seeded.ID).Items, i => Assert.Equal(0m, i.Dispatched));
            Assert.Empty(History(db));

            // An unknown document ID is also reported as a failure.
            document.ID = 999;
            Assert.False((await dispatches.UpdateDispatchDocument(document, "USR", "EST")).Item1);
        }

        [Fact]
        public async Task ReverseDispatchDocument_UndoesOneLocation_LogsNegatives_AndLeavesTheDocumentPending()
        {
            using var db = new Db();
            // The document is complete. At 01 there is an item with serial S1 dispatched and a
            // plain item with 3 dispatched. At 02 there is an item with 2 dispatched.
            var seeded = Dispatch("A-1", DispatchStatus.COMPLETO, DateTime.Today, Item("01", 2, 1, ("S1", 1), ("S2", 0)), Item("01", 5, 3), Item("02", 2, 2));
            db.Seed(seeded);

            Assert.Equal((true, ""), await db.Get<IDispatchRepository>().ReverseDispatchDocument(seeded.ID, "01", "USR", "EST"));

            var saved = Reload(db, seeded.ID);
            // Location 01's items drop to 0, while the item at 02 keeps its 2.
            Assert.Equal([0m, 0m, 2m], saved.Items.OrderBy(i => i.ID).Select(i => i.Dispatched));
            // Reversing any location takes the document from complete back to pending.
            Assert.Equal((short)DispatchStatus.PENDIENTE, saved.State);
            Assert.All(saved.Items.SelectMany(i => i.Serials), s => Assert.Equal(0, s.Dispatched));
            var history = History(db);
            // The reversal is logged as negative amounts: -1 for serial S1 and -3 for the plain
            // item. S2, never dispatched, gets no row, and neither does the item at 02.
            Assert.Equal([("S1", -1m), (null, -3m)], history.Select(h => (h.Serial, h.Dispatched)));
            Assert.All(history, h => Assert.Equal(("A-1", "01", "USR", "EST"), (h.NumeroD, h.CodUbic, h.CodUsua, h.CodEsta)));
        }

        [Fact]
        public async Task ReverseDispatchDocument_UnknownDocument_ReportsFalse()
        {
            using var db = new Db();

            // Nothing was seeded, so document ID 1 does not exist.
            var (success, message) = await db.Get<IDispatchRepository>().ReverseDispatchDocument(1, "01", "USR", "EST");

            Assert.False(success);
            Assert.NotEmpty(message);
        }

        [Fact]
        public async Task GetDispatchHistory_ReturnsTheDocumentsRowsAtTheLocation_NewestFirst()
        {
            using var db = new Db();
            var day = new DateTime(2024, 3, 10);
            db.Seed(
                new DispatchHistoryEntity { NumeroD = "A-1", CodUbic = "01", Date = day, Dispatched = 1 },
                new DispatchHistoryEntity { NumeroD = "A-1", CodUbic = "01", Date = day.AddHours(1), Dispatched = 2 },
                new DispatchHistoryEntity { NumeroD = "A-1", CodUbic = "02", Date = day, Dispatched = 3 },
                new DispatchHistoryEntity { NumeroD = "A-2", CodUbic = "01", Date = day, Dispatched = 4 });

            var history = await db.Get<IDispatchRepository>().GetDispatchHistory("A-1", "01");

            // Only A-1's rows at 01 are returned, the later one first: 2, then 1. The row at 02
            // and the row for A-2 are excluded.
            Assert.Equal([2m, 1m], history.Select(h => h.Dispatched));
        }
    }
}
