/*
 * Tests run the client and supplier repositories against a new database file per test. Each test
 * builds a Db, seeds rows through a separate context, resolves the repository interface from the
 * container, calls it, and then checks the returned tuple or reads the stored rows back. The
 * filter tests check several things: matching on code, Descrip or ID3 regardless of case, ordering
 * by code, paging, and a count that covers every match rather than only the page. Writes must
 * return (true, "") on success, and false with a non-empty message when they fail.
 */
using Entities.SAINTEntities;
using Repository.SACLIERepository;
using Repository.SAPROVRepository;

namespace Repository.Tests
{
    public class ClientTests
    {
        [Fact]
        public async Task GetAllClientsWithFilterAsync_MatchesCodeDescripOrID3IgnoringCase_OrderedAndPaged_CountsAllMatches()
        {
            using var db = new Db();
            // "lopez" matches C3 through Descrip and C1 through ID3 "J-LOPEZ". The code LOP1 does
            // not contain it, so there are two matches, listed by code as C1 then C3.
            db.Seed(
                new SACLIEEntity { CodClie = "C3", Descrip = "Comercial Lopez" },
                new SACLIEEntity { CodClie = "LOP1" },
                new SACLIEEntity { CodClie = "C1", ID3 = "J-LOPEZ" },
                new SACLIEEntity { CodClie = "C2", Descrip = "Otro", ID3 = "V-1" });
            var clients = db.Get<ISACLIERepository>();

            var (page, count, success, _) = await clients.GetAllClientsWithFilterAsync("lopez", false, 0, 10);
            Assert.True(success);
            Assert.Equal(2, count);
            Assert.Equal(["C1", "C3"], page.Select(e => e.CodClie));

            (page, count, _, _) = await clients.GetAllClientsWithFilterAsync("LOP", false, 1, 1);
            // "LOP" also matches LOP1, so the ordered matches are C1, C3 and LOP1. Page 1 with
            // size 1 returns only C3, while the count stays 3.
            Assert.Equal(3, count);
            Assert.Equal(["C3"], page.Select(e => e.CodClie));

            // An empty filter matches all four seeded clients; Item2 is the total count.
            Assert.Equal(4, (await clients.GetAllClientsWithFilterAsync("", false, 0, 10)).Item2);
        }

        [Fact]
        public async Task GetAllClientsWithFilterAsync_OnlyWithBalance_LeavesOutZeroAndNegativeBalances()
        {
            using var db = new Db();
            db.Seed(
                new SACLIEEntity { CodClie = "C1", Saldo = 10m },
                new SACLIEEntity { CodClie = "C2", Saldo = 0m },
                new SACLIEEntity { CodClie = "C3", Saldo = -5m });
            var clients = db.Get<ISACLIERepository>();

            // The true flag keeps only balances above zero, so C2 at 0 and C3 at -5 are left out
            // of both the page and the count.
            var (page, count, _, _) = await clients.GetAllClientsWithFilterAsync("", true, 0, 10);
            Assert.Equal(1, count);
            Assert.Equal(["C1"], page.Select(e => e.CodClie));
        }

        [Fact]
        public async Task GetClientByCodClieAsync_ReturnsTheClient_AndSuccessWithNullWhenMissing()
        {
            using var db = new Db();
            db.Seed(new SACLIEEntity { CodClie = "C1", Descrip = "Cliente Uno" });
            var clients = db.Get<ISACLIERepository>();

            var (client, success, _) = await clients.GetClientByCodClieAsync("C1");
            Assert.True(success);
            Assert.Equal("Cliente Uno", client.Descrip);

            // An unknown code is not a failure; success stays true and the client is null.
            var missing = await clients.GetClientByCodClieAsync("C2");
            Assert.True(missing.Item2);
            Assert.Null(missing.Item1);
        }

        [Fact]
        public async Task AddClientAsync_AddsTheClient_AndFailsWithAMessageOnADuplicateCode()
        {
            using var db = new Db();
            var clients = db.Get<ISACLIERepository>();

            Assert.Equal((true, ""), await clients.AddClientAsync(new SACLIEEntity { CodClie = "C1", Descrip = "Uno" }));
            // A second add with the same CodClie must fail. The check below shows the first row's
            // Descrip is unchanged and no second row was stored.
            var (success, message) = await clients.AddClientAsync(new SACLIEEntity { CodClie = "C1", Descrip = "Otro" });

            Assert.False(success);
            Assert.NotEmpty(message);
            Assert.Equal(["Uno"], db.Query(ctx => ctx.SACLIE.Select(e => e.Descrip).ToList()));
        }

        [Fact]
        public async Task UpdateClientAsync_SavesTheChanges_AndFailsWithAMessageForAMissingCode()
        {
            using var db = new Db();
            db.Seed(new SACLIEEntity { CodClie = "C1", Descrip = "Uno", Saldo = 5m });
            var clients = db.Get<ISACLIERepository>();

            Assert.Equal((true, ""), await clients.UpdateClientAsync(new SACLIEEntity { CodClie = "C1", Descrip = "Nuevo", Saldo = 7m }));
            // This reads through a separate context, so it proves the update reached the database
            // file.
            var saved = db.Query(ctx => ctx.SACLIE.Single());
            Assert.Equal(("Nuevo", 7m), (saved.Descrip, saved.Saldo));

            // Updating an unknown code fails, and the count below shows it did not insert a row
            // instead.
            var (success, message) = await clients.UpdateClientAsync(new SACLIEEntity { CodClie = "C9" });
            Assert.False(success);
            Assert.NotEmpty(message);
            Assert.Equal(1, db.Query(ctx => ctx.SACLIE.Count()));
        }

        [Fact]
        public async Task DeleteClientAsync_RemovesTheClient_AndFailsWithAMessageForAMissingCode()
        {
            using var db = new Db();
            db.Seed(new SACLIEEntity { CodClie = "C1" }, new SACLIEEntity { CodClie = "C2" });
            var clients = db.Get<ISACLIERepository>();

            Assert.Equal((true, ""), await clients.DeleteClientAsync("C1"));
            Assert.Equal(["C2"], db.Query(ctx => ctx.SACLIE.Select(e => e.CodClie).ToList()));

            // C1 is already gone, so this deletes an absent code and must report failure.
            var (success, message) = await clients.DeleteClientAsync("C9");
            Assert.False(success);
            Assert.NotEmpty(message);
        }

        [Fact]
        public void GetClientHistory_ReturnsTheClientsReceivables_NewestFirst()
        {
            using var db = new Db();
            // Three rows belong to C1. P1, dated March, is newest, while F1 and N1 share a January
            // date; the expected order puts N1, NroUnico 4, before F1, NroUnico 1. The C2 row must
            // not appear.
            db.Seed(
                new SAACXCEntity { NroUnico = 1, CodClie = "C1", FechaE = new DateTime(2024, 1, 5), TipoCXC = "10", NumeroD = "F1", Document = "Factura", Monto = 100m, Saldo = 40m },
                new SAACXCEntity { NroUnico = 2, CodClie = "C1", FechaE = new DateTime(2024, 3, 1), TipoCXC = "41", NumeroD = "P1", Document = "Pago", Monto = 60m },
                new SAACXCEntity { NroUnico = 3, CodClie = "C2", FechaE = new DateTime(2024, 2, 1), NumeroD = "F9" },
                new SAACXCEntity { NroUnico = 4, CodClie = "C1", FechaE = new DateTime(2024, 1, 5), TipoCXC = "20", NumeroD = "N1" });

            var history = db.Get<ISACLIERepository>().GetClientHistory("C1");

            Assert.Equal(["P1", "N1", "F1"], history.Select(e => e.NumeroD));
            // The oldest entry, F1, comes last, and its date, type, document, amount and balance
            // must come through unchanged.
            var invoice = history.Last();
            Assert.Equal((new DateTime(2024, 1, 5), "10", "Factura", 100m, 40m), (invoice.FechaE, invoice.TipoCXC, invoice.Document, invoice.Monto, invoice.Saldo));
        }

        [Fact]
        public async Task Suppliers_AddFindListAndDelete_ListCountIsAllMatches_DeletingAMissingCodeFails()
        {
            using var db = new Db();
            var suppliers = db.Get<ISAPROVRepository>();

            Assert.Equal((true, ""), await suppliers.AddAsync(new SAPROVEntity { CodProv = "P2", Descrip = "Dos", Saldo = 3m }));
            Assert.Equal((true, ""), await suppliers.AddAsync(new SAPROVEntity { CodProv = "P1", ID3 = "J-DOS" }));
            Assert.Equal("Dos", (await suppliers.GetByCodProvAsync("P2")).provider.Descrip);

            // "dos" matches P2 through Descrip "Dos" and P1 through ID3 "J-DOS". With a page size
            // of 1, only P1 comes back, while totalCount is 2.
            var (data, totalCount, _, _) = await suppliers.GetAllWithFilterAsync("dos", false, 0, 1);
            Assert.Equal(2, totalCount);
            Assert.Equal(["P1"], data.Select(e => e.CodProv));
            // Only P2 has a positive balance (3); P1 keeps the default.
            Assert.Equal(["P2"], (await suppliers.GetAllWithFilterAsync("", true, 0, 10)).Data.Select(e => e.CodProv));

            Assert.Equal((true, ""), await suppliers.DeleteAsync("P2"));
            Assert.Null((await suppliers.GetByCodProvAsync("P2")).provider);
            // P2 was deleted above, so deleting it again must report AccessSuccesfull as false.
            Assert.False((await suppliers.DeleteAsync("P2")).AccessSuccesfull);
        }
    }
}
