/*
 * Tests the payable (SAACXP) and receivable (SAACXC) repositories and the SACORRELSIS counter
 * repository against real tables. Each test builds its own Db, seeds entity rows, resolves a
 * repository interface with Db.Get, calls it and reads the tables back with Db.Query. Most
 * scenarios run twice with the same numbers, once per side. The figures are chosen so each result
 * can be traced by hand: withholdings given back to balances, an invoice edit whose total is
 * divided by the factor, and payments that leave 16 on every balance they touch.
 */
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.SAACXCRepository;
using Repository.SAACXPRepository;
using Repository.SACORRELSISRepository;
using Stubs;

namespace Repository.Tests
{
    public class AccountsTests
    {
        /// <summary>
        /// Edit DTO for UpdateInvoice, with factor 40 unless given. Subtotal less both discounts
        /// plus freight (1000 - 30 - 20 + 50) equals TExento plus TGravable (100 + 900). The tests
        /// then expect MtoTotal 1144, which is 1000 + 144 of tax, and MontoMEx 28.6, which is 1144
        /// / 40.
        /// </summary>
        private static DocumentDetailedDto Edited(int nroUnico, decimal factor = 40) => new()
        {
            NroUnico = nroUnico, NroCtrol = "00-9", Detalle = "FACTURA EDITADA", ID3 = "J-9", DescripProveedor = "Nuevo nombre",
            RepresentateProveedor = "Ana", Nota1 = "nota", Posteo = new(2026, 3, 2), Emision = new(2026, 3, 1), Vence = new(2026, 4, 1),
            CodOper = "OP2", Factor = factor, Subtotal = 1000, PrimerDescto = 30, SegundoDescto = 20, Fletes = 50,
            TExento = 100, TGravable = 900, MtoTax = 144,
        };

        /// <summary>
        /// Only C1's TipoCXC 50 rows are summed: 100 + 40 = 140 and 2.5 + 1 = 3.5. Row 3 (Saldo
        /// 0.009) falls under 0.01 and is left out, row 4 is type 10, and row 5 belongs to C2.
        /// </summary>
        [Fact]
        public async Task GetAdvancesByCodClie_SumsOpenAdvances_LeavingOutOneUnder001()
        {
            // Seed writes these rows to the Db's tables before the repository is resolved and
            // called.
            using var db = new Db();
            db.Seed(
                new SAACXCEntity { NroUnico = 1, TipoCXC = "50", CodClie = "C1", Saldo = 100, SaldoMEx = 2.5m },
                new SAACXCEntity { NroUnico = 2, TipoCXC = "50", CodClie = "C1", Saldo = 40, SaldoMEx = 1 },
                new SAACXCEntity { NroUnico = 3, TipoCXC = "50", CodClie = "C1", Saldo = 0.009m, SaldoMEx = 0.0002m },
                new SAACXCEntity { NroUnico = 4, TipoCXC = "10", CodClie = "C1", Saldo = 500, SaldoMEx = 12.5m },
                new SAACXCEntity { NroUnico = 5, TipoCXC = "50", CodClie = "C2", Saldo = 70, SaldoMEx = 1.75m });

            var (balance, balanceMEx, success, _) = await db.Get<ISAACXCRepository>().GetAdvancesByCodClie("C1");

            Assert.True(success);
            Assert.Equal((140m, 3.5m), (balance, balanceMEx));
        }

        /// <summary>
        /// Same data on the payable side: rows 1 and 2 give (140, 3.5), while the 0.009 row, the
        /// type 10 row and provider P2 are not counted.
        /// </summary>
        [Fact]
        public async Task GetAdvancesByCodProv_SumsOpenAdvances_LeavingOutOneUnder001()
        {
            using var db = new Db();
            db.Seed(
                new SAACXPEntity { NroUnico = 1, TipoCXP = "50", CodProv = "P1", Saldo = 100, SaldoMEx = 2.5m },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "50", CodProv = "P1", Saldo = 40, SaldoMEx = 1 },
                new SAACXPEntity { NroUnico = 3, TipoCXP = "50", CodProv = "P1", Saldo = 0.009m, SaldoMEx = 0.0002m },
                new SAACXPEntity { NroUnico = 4, TipoCXP = "10", CodProv = "P1", Saldo = 500, SaldoMEx = 12.5m },
                new SAACXPEntity { NroUnico = 5, TipoCXP = "50", CodProv = "P2", Saldo = 70, SaldoMEx = 1.75m });

            var (balance, balanceDs, success, _) = await db.Get<ISAACXPRepository>().GetAdvancesByCodProv("P1");

            Assert.True(success);
            Assert.Equal((140m, 3.5m), (balance, balanceDs));
        }

        /// <summary>
        /// ValueInt 42 is left-padded with zeros to LenCorrel 6 and prefixed with F, giving
        /// F000042. A FieldName with no row gives "0", not an exception.
        /// </summary>
        [Fact]
        public async Task GetCurrentCorrel_GivesPrefixAndPaddedValue_OnEitherOverload_AndZeroForAnUnknownField()
        {
            using var db = new Db();
            db.Seed(new SACORRELSISEntity { FieldName = "PrxFact", Prefijo = "F", ValueInt = 42, LenCorrel = 6 });
            var correl = db.Get<ISACORRELSISRepository>();

            Assert.Equal("F000042", await correl.GetCurrentCorrel("PrxFact"));
            Assert.Equal("0", await correl.GetCurrentCorrel("PrxNotaC"));
            // This overload reads through the context it is given, here inside an uncommitted
            // transaction, so it sees the PrxRetenIVA row just saved. With a null Prefijo, 7
            // padded to 8 digits gives 00000007.
            using var context = new SqliteApplicationDbContext(db.File);
            using var transaction = context.Database.BeginTransaction();
            context.SACORRELSIS.Add(new SACORRELSISEntity { FieldName = "PrxRetenIVA", ValueInt = 7, LenCorrel = 8 });
            context.SaveChanges();
            Assert.Equal("00000007", await correl.GetCurrentCorrel(context, "PrxRetenIVA"));
        }

        /// <summary>
        /// The view holds 20260100000007 and a NULL. 00000007 is reported as taken because it
        /// matches the end of the stored number; the NULL row matches nothing, so 00000008 is free.
        /// </summary>
        [Fact]
        public void VerifyAvailabilityOfTheIVAWithholdingNumber_ComparesTheBookNumbersWithoutTheirPrefix()
        {
            using var db = new Db();
            // Raw SQL writes straight into the view, which this context maps as an ordinary table.
            db.Query(ctx => ctx.Database.ExecuteSqlRaw("INSERT INTO VW_ADM_LIBROIVACOMPRAS (NRORETENCION) VALUES ('20260100000007'), (NULL)"));
            var payables = db.Get<ISAACXPRepository>();

            Assert.False(payables.VerifyAvailabilityOfTheIVAWithholdingNumber("00000007"));
            Assert.True(payables.VerifyAvailabilityOfTheIVAWithholdingNumber("00000008"));
        }

        /// <summary>
        /// Only row 1, a TipoCXP 20 withholding, blocks its number. 00000006 is on a TipoCXP 81
        /// withholding and 00000007 on a type 10 document without EsReten, so both count as free.
        /// </summary>
        [Fact]
        public void VerifyAvailabilityOfTheISLRWithholdingNumber_IsTakenOnlyByAWithholdingOtherThanIVA()
        {
            using var db = new Db();
            db.Seed(
                new SAACXPEntity { NroUnico = 1, TipoCXP = "20", NumeroD = "00000005", EsReten = 1 },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "81", NumeroD = "00000006", EsReten = 1 },
                new SAACXPEntity { NroUnico = 3, TipoCXP = "10", NumeroD = "00000007" });
            var payables = db.Get<ISAACXPRepository>();

            Assert.False(payables.VerifyAvailabilityOfTheISLRWithholdingNumber("00000005"));
            Assert.True(payables.VerifyAvailabilityOfTheISLRWithholdingNumber("00000006"));
            Assert.True(payables.VerifyAvailabilityOfTheISLRWithholdingNumber("00000007"));
        }

        [Fact]
        public async Task ReverseIVAWithholding_GivesTheBalanceBack_AndRemovesTheWithholding()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Saldo = 1000 },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", NumeroD = "C-1", Factor = 40, Saldo = 400, SaldoMEx = 10, RetenIVA = 120 },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "81", CodProv = "P1", NumeroD = "20260100000007", EsReten = 1, Monto = 120 },
                new SAACXPEntity { NroUnico = 3, TipoCXP = "41", CodProv = "P1", NumeroD = "P-1" },
                new SAPAGCXPEntity { NroPpal = 2, NroRegi = 1, Monto = 120, EsReten = 1 },
                new SAPAGCXPEntity { NroPpal = 3, NroRegi = 1, Monto = 640 },
                new SAIPACOMEntity { TipoCom = "H", NumeroD = "C-1", CodProv = "P1", TipoPag = 7, Monto = 120 },
                new SAIPACOMEntity { TipoCom = "H", NumeroD = "C-1", CodProv = "P1", TipoPag = 1, Monto = 500 },
                new SACOMPEntity { TipoCom = "H", NumeroD = "C-1", CodProv = "P1", RetenIVA = 120, Contado = 620, Credito = 540, NumeroR = "20260100000007" });

            // The withholding NumeroD in SAACXP identifies the whole reversal. The assertions
            // below check each table it touches.
            Assert.Equal((true, ""), await db.Get<ISAACXPRepository>().ReverseIVAWithholding("20260100000007"));

            var document = db.Query(ctx => ctx.SAACXP.Find(1)!);
            // Document 1 gets the 120 back: Saldo 400 + 120 = 520, SaldoMEx 10 + 120 / 40 = 13,
            // and RetenIVA is cleared to 0.
            Assert.Equal((520m, 13m, 0m), (document.Saldo, document.SaldoMEx, document.RetenIVA));
            // Only the TipoPag 7 instrument, the 120 withholding row, is removed from the
            // purchase; the TipoPag 1 row of 500 stays.
            Assert.Equal([1], db.Query(ctx => ctx.SAIPACOM.Select(e => (int)e.TipoPag).ToList()));
            var purchase = db.Query(ctx => ctx.SACOMP.Single());
            // The purchase moves the 120 from Contado to Credito (620 - 120 = 500, 540 + 120 =
            // 660) and loses both RetenIVA and NumeroR.
            Assert.Equal((0m, 500m, 660m, (string?)null), (purchase.RetenIVA, purchase.Contado, purchase.Credito, purchase.NumeroR));
            // The provider's Saldo rises by the amount reversed: 1000 + 120 = 1120.
            Assert.Equal(1120m, db.Query(ctx => ctx.SAPROV.Find("P1")!.Saldo));
            // The withholding document 2 is deleted, while the purchase document 1 and the
            // unrelated type 41 document 3 stay.
            Assert.Equal([1, 3], db.Query(ctx => ctx.SAACXP.Select(e => e.NroUnico).OrderBy(e => e).ToList()));
            // The application rows with NroPpal 2 go with their withholding; NroPpal 3 belongs to
            // document 3 and stays.
            Assert.Equal([3], db.Query(ctx => ctx.SAPAGCXP.Select(e => e.NroPpal).ToList()));
        }

        /// <summary>
        /// Passing a TipoCXP 20 number to the IVA reversal must fail. Saldo still at 400 and both
        /// SAACXP rows present show that no partial change survives the failure.
        /// </summary>
        [Fact]
        public async Task ReverseIVAWithholding_OfAnISLRNumber_FailsAndUndoesTheBalancesGivenBack()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Saldo = 1000 },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", NumeroD = "C-1", Factor = 40, Saldo = 400, SaldoMEx = 10 },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "20", CodProv = "P1", NumeroD = "00000005", EsReten = 1, Monto = 30 },
                new SAPAGCXPEntity { NroPpal = 2, NroRegi = 1, Monto = 30, EsReten = 1 });

            var (success, message) = await db.Get<ISAACXPRepository>().ReverseIVAWithholding("00000005");

            Assert.False(success);
            Assert.NotEmpty(message);
            Assert.Equal(400m, db.Query(ctx => ctx.SAACXP.Find(1)!.Saldo));
            Assert.Equal(2, db.Query(ctx => ctx.SAACXP.Count()));
        }

        [Fact]
        public async Task ReverseISLRWithholding_GivesTheBalanceBack_AndRemovesTheWithholding()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Saldo = 1000 },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", NumeroD = "C-1", Factor = 40, Saldo = 400, SaldoMEx = 10, CancelI = 30 },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "20", CodProv = "P1", NumeroD = "00000005", EsReten = 1, Monto = 30 },
                new SAPAGCXPEntity { NroPpal = 2, NroRegi = 1, Monto = 30, EsReten = 1 },
                new SAIPACOMEntity { TipoCom = "H", NumeroD = "C-1", CodProv = "P1", TipoPag = 8, Monto = 30 },
                new SACOMPEntity { TipoCom = "H", NumeroD = "C-1", CodProv = "P1", CancelI = 30, Contado = 630, Credito = 530 });

            // The ISLR reversal mirrors the IVA one, but works on CancelI and TipoPag 8.
            Assert.Equal((true, ""), await db.Get<ISAACXPRepository>().ReverseISLRWithholding("00000005"));

            var document = db.Query(ctx => ctx.SAACXP.Find(1)!);
            // Saldo 400 + 30 = 430, SaldoMEx 10 + 30 / 40 = 10.75, and CancelI goes back to 0.
            Assert.Equal((430m, 10.75m, 0m), (document.Saldo, document.SaldoMEx, document.CancelI));
            Assert.Empty(db.Query(ctx => ctx.SAIPACOM.ToList()));
            var purchase = db.Query(ctx => ctx.SACOMP.Single());
            // The purchase moves the 30 from Contado to Credito (630 - 30 = 600, 530 + 30 = 560)
            // and its CancelI is cleared.
            Assert.Equal((0m, 600m, 560m), (purchase.CancelI, purchase.Contado, purchase.Credito));
            // The provider's Saldo rises by the 30 reversed: 1000 + 30 = 1030.
            Assert.Equal(1030m, db.Query(ctx => ctx.SAPROV.Find("P1")!.Saldo));
            Assert.Equal([1], db.Query(ctx => ctx.SAACXP.Select(e => e.NroUnico).ToList()));
            Assert.Empty(db.Query(ctx => ctx.SAPAGCXP.ToList()));
        }

        /// <summary>
        /// Withholding 3 was applied to documents 1 and 2 (NroRegi 1 and 2). Withholding 4 has two
        /// rows that both point to document 1.
        /// </summary>
        [Fact]
        public async Task ReverseWithholdings_OfSeveralApplicationRows_LeaveNoneOfThemBehind()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1" },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", NumeroD = "C-1", Factor = 40 },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "10", CodProv = "P1", NumeroD = "C-2", Factor = 40 },
                new SAACXPEntity { NroUnico = 3, TipoCXP = "81", CodProv = "P1", NumeroD = "20260100000007", EsReten = 1, Monto = 200 },
                new SAACXPEntity { NroUnico = 4, TipoCXP = "20", CodProv = "P1", NumeroD = "00000005", EsReten = 1, Monto = 30 },
                new SAPAGCXPEntity { NroPpal = 3, NroRegi = 1, Monto = 120, EsReten = 1 },
                new SAPAGCXPEntity { NroPpal = 3, NroRegi = 2, Monto = 80, EsReten = 1 },
                new SAPAGCXPEntity { NroPpal = 4, NroRegi = 1, Monto = 20, EsReten = 1 },
                new SAPAGCXPEntity { NroPpal = 4, NroRegi = 1, Monto = 10, EsReten = 1 });
            var payables = db.Get<ISAACXPRepository>();

            Assert.True((await payables.ReverseIVAWithholding("20260100000007")).Item1);
            Assert.True((await payables.ReverseISLRWithholding("00000005")).Item1);

            // Document 1 gets 120 + 20 + 10 = 150 and document 2 gets 80. That shows each row is
            // given back through its NroRegi, including both rows sharing NroRegi 1.
            Assert.Equal([150m, 80m], db.Query(ctx => ctx.SAACXP.OrderBy(e => e.NroUnico).Select(e => e.Saldo).ToList()));
            // No application row of either withholding is left behind.
            Assert.Empty(db.Query(ctx => ctx.SAPAGCXP.ToList()));
        }

        [Fact]
        public async Task UpdateInvoice_OfAPayable_WritesThePayableItsPurchaseAndTheProvidersRepresentative()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Represent = "Luis" },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", NumeroD = "C-1", Saldo = 500 },
                new SACOMPEntity { TipoCom = "H", NumeroD = "C-1", CodProv = "P1" });

            // A single call writes three tables: the provider, the SACOMP purchase matched by
            // TipoCom H, NumeroD and CodProv, and the payable itself.
            Assert.Equal((true, ""), await db.Get<ISAACXPRepository>().UpdateInvoice(Edited(1)));

            // RepresentateProveedor from the DTO replaces the provider's Represent.
            Assert.Equal("Ana", db.Query(ctx => ctx.SAPROV.Find("P1")!.Represent));
            var p = db.Query(ctx => ctx.SACOMP.Single());
            Assert.Equal(("00-9", "J-9", "Nuevo nombre", "nota", "OP2"), (p.NroCtrol, p.ID3, p.Descrip, p.Notas1, p.CodOper));
            Assert.Equal((new DateTime(2026, 3, 2), new DateTime(2026, 3, 1), new DateTime(2026, 4, 1)), (p.FechaE, p.FechaI, p.FechaV));
            // MtoTotal 1144 and MontoMEx 1144 / 40 = 28.6 are written to the purchase beside the
            // amounts copied from the DTO.
            Assert.Equal((40m, 1000m, 30m, 20m, 50m, 100m, 900m, 144m, 1144m, 28.6m), (p.Factor, p.Monto, p.Descto1, p.Descto2, p.Fletes, p.TExento, p.TGravable, p.MtoTax, p.MtoTotal, p.MontoMEx));
            var d = db.Query(ctx => ctx.SAACXP.Find(1)!);
            // On the payable, Detalle goes to Document and DescripProveedor to Descrip.
            Assert.Equal(("00-9", "FACTURA EDITADA", "J-9", "Nuevo nombre", "nota", "OP2"), (d.NroCtrol, d.Document, d.ID3, d.Descrip, d.Notas1, d.CodOper));
            Assert.Equal((new DateTime(2026, 3, 2), new DateTime(2026, 3, 1), new DateTime(2026, 4, 1)), (d.FechaE, d.FechaI, d.FechaV));
            // On the payable, Subtotal goes to MontoNeto and TGravable to BaseImpo, and Monto
            // takes the total 1144. Saldo keeps its 500, so an edit changes no balance.
            Assert.Equal((40m, 1000m, 100m, 900m, 144m, 1144m, 28.6m, 500m), (d.Factor, d.MontoNeto, d.TExento, d.BaseImpo, d.MtoTax, d.Monto, d.MontoMEx, d.Saldo));
        }

        /// <summary>
        /// A Factor of 0 must make the call fail. Represent staying Luis shows the provider write
        /// does not outlast that failure.
        /// </summary>
        [Fact]
        public async Task UpdateInvoice_OfAPayable_WithAZeroFactor_FailsAndKeepsTheProviderAsItWas()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Represent = "Luis" },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", NumeroD = "C-1" });

            var (success, message) = await db.Get<ISAACXPRepository>().UpdateInvoice(Edited(1, factor: 0));

            Assert.False(success);
            Assert.NotEmpty(message);
            Assert.Equal("Luis", db.Query(ctx => ctx.SAPROV.Find("P1")!.Represent));
        }

        [Fact]
        public async Task UpdateInvoice_OfAReceivable_WritesTheReceivableItsSaleAndTheClientsRepresentative()
        {
            using var db = new Db();
            db.Seed(
                new SACLIEEntity { CodClie = "C1", Represent = "Luis" },
                new SAACXCEntity { NroUnico = 1, TipoCXC = "10", CodClie = "C1", NumeroD = "A-1", Saldo = 500 },
                new SAFACTEntity { CodSucu = "00000", TipoFac = "A", NumeroD = "A-1", CodClie = "C1" });

            // The receivable side writes the client, the SAFACT sale matched by NumeroD, and the
            // receivable itself.
            Assert.Equal((true, ""), await db.Get<ISAACXCRepository>().UpdateInvoice(Edited(1)));

            Assert.Equal("Ana", db.Query(ctx => ctx.SACLIE.Find("C1")!.Represent));
            var f = db.Query(ctx => ctx.SAFACT.Single());
            // The sale gets no NroCtrol check here, because SAFACT has no such column.
            Assert.Equal(("J-9", "Nuevo nombre", "nota", "OP2"), (f.ID3, f.Descrip, f.Notas1, f.CodOper));
            Assert.Equal((new DateTime(2026, 3, 2), new DateTime(2026, 3, 1), new DateTime(2026, 4, 1)), (f.FechaE, f.FechaI, f.FechaV));
            Assert.Equal((40m, 1000m, 30m, 20m, 50m, 100m, 900m, 144m, 1144m, 28.6m), (f.Factor, f.Monto, f.Descto1, f.Descto2, f.Fletes, f.TExento, f.TGravable, f.MtoTax, f.MtoTotal, f.MontoMEx));
            var d = db.Query(ctx => ctx.SAACXC.Find(1)!);
            // Only Document, Notas1 and CodOper are checked as texts on the receivable; ID3 and
            // Descrip are checked on the sale.
            Assert.Equal(("FACTURA EDITADA", "nota", "OP2"), (d.Document, d.Notas1, d.CodOper));
            Assert.Equal((new DateTime(2026, 3, 2), new DateTime(2026, 3, 1), new DateTime(2026, 4, 1)), (d.FechaE, d.FechaI, d.FechaV));
            // Same amounts as on the payable side: total 1144, 28.6 in the other currency, and the
            // Saldo of 500 untouched.
            Assert.Equal((40m, 1000m, 100m, 900m, 144m, 1144m, 28.6m, 500m), (d.Factor, d.MontoNeto, d.TExento, d.BaseImpo, d.MtoTax, d.Monto, d.MontoMEx, d.Saldo));
        }

        [Fact]
        public async Task RegisterDocumentsPay_OfAPayable_WithAnAdvanceAndAnIVAWithholding_LowersTheAdvanceTheDocumentAndPagosA_KeepingWhatIsUnderHalfAUnit()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Saldo = 1000, PagosA = 400 },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", Factor = 40, Saldo = 1000, SaldoMEx = 25 },
                new SAACXPEntity { NroUnico = 2, TipoCXP = "50", CodProv = "P1", Factor = 40, Saldo = 400, SaldoMEx = 10 });
            // The instruments, 384 with TipoIns 6 (9.6 at rate 40) and 480 with TipoIns 0, plus
            // the 120 withholding add up to the 984 paid on document 1.
            var payData = new CxCPayDto
            {
                CodBene = "P1", ExchangeRate = 40, AmountToPay = 984, TotalAmountToPay = 984, IVAWithholdingAmount = 120, IVAWithholdingNumber = "20260100000001",
                PaymentDetailed = [new() { NroUnico = 1, TipoDoc = "10", DocumentAmount = 1000, AmountToPay = 984, IVAWithholdingAmount = 120 }],
                PaymentInstruments = [new() { TipoIns = 6, Amount = 384, ReferentialAmount = 9.6m, ExchangeRate = 40, OriginalExchangeRate = 40 }, new() { TipoIns = 0, Amount = 480 }],
            };

            var (paymentNroUnico, _, _, success, _) = await db.Get<ISAACXPRepository>().RegisterDocumentsPay(payData, null!);

            Assert.True(success);
            // Document 1: 1000 - 984 = 16, and 16 / 40 = 0.4. Advance 2: 400 - 384 = 16, also 0.4.
            // The 0.4 is under half a unit yet stays; it is not cleared to 0.
            Assert.Equal([(16m, 0.4m), (16m, 0.4m)], db.Query(ctx => ctx.SAACXP.Where(e => e.NroUnico <= 2).OrderBy(e => e.NroUnico).AsEnumerable().Select(e => (e.Saldo, e.SaldoMEx)).ToList()));
            // The new payment row records in SaldoAct the same 16 that remains on document 1.
            Assert.Equal(16m, db.Query(ctx => ctx.SAACXP.Find(paymentNroUnico)!.SaldoAct));
            var provider = db.Query(ctx => ctx.SAPROV.Find("P1")!);
            // Saldo 1000 - 984 = 16. PagosA 400 - 384 = 16, which is the TipoIns 6 amount the
            // advance also lost.
            Assert.Equal((16m, 16m), (provider.Saldo, provider.PagosA));
        }

        [Fact]
        public async Task RegisterDebitNote_OfAPayable_WithAPositiveDifference_SettlesTheDifferenceNoteToZero()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Saldo = 1000 },
                new SAACXPEntity { NroUnico = 1, TipoCXP = "10", CodProv = "P1", Factor = 40, Saldo = 1000, SaldoMEx = 25 });
            var payData = new CxCPayDto
            {
                CodBene = "P1", ExchangeRate = 40, AmountToPay = 440, ApplyExchangeDifference = true, ExchangeDifference = 40,
                PaymentDetailed = [new() { NroUnico = 1, TipoDoc = "10", DocumentAmount = 1000, AmountToPay = 400 }],
            };

            // The call returns the NroUnico of the difference note it creates, which the
            // assertions below look up.
            var (_, noteNroUnico, success, _) = await db.Get<ISAACXPRepository>().RegisterDebitNote(payData);

            Assert.True(success);
            var note = db.Query(ctx => ctx.SAACXP.Find(noteNroUnico)!);
            // The note is TipoCXP 30 and ends with both balances at 0, so the 40 difference is
            // settled and not left open.
            Assert.Equal(("30", 0m, 0m), (note.TipoCXP, note.Saldo, note.SaldoMEx));
            // Document 1 falls only by the 400 applied to it: 1000 - 400 = 600, and 600 / 40 = 15.
            Assert.Equal((600m, 15m), db.Query(ctx => ctx.SAACXP.Where(e => e.NroUnico == 1).AsEnumerable().Select(e => (e.Saldo, e.SaldoMEx)).Single()));
            // The provider ends at 1000 - 400 = 600, so the 40 note leaves no net trace on its
            // Saldo.
            Assert.Equal(600m, db.Query(ctx => ctx.SAPROV.Find("P1")!.Saldo));
        }

        [Fact]
        public async Task RegisterDocumentsPay_OfAReceivable_WithAnAdvanceAndAnIVAWithholding_LowersTheAdvanceTheDocumentAndPagosA_KeepingWhatIsUnderHalfAUnit()
        {
            using var db = new Db();
            db.Seed(
                new SACLIEEntity { CodClie = "C1", Saldo = 1000, PagosA = 400 },
                new SAACXCEntity { NroUnico = 1, TipoCXC = "10", CodClie = "C1", Factor = 40, Saldo = 1000, SaldoMEx = 25 },
                new SAACXCEntity { NroUnico = 2, TipoCXC = "50", CodClie = "C1", Factor = 40, Saldo = 400, SaldoMEx = 10 });
            var payData = new CxCPayDto
            {
                CodBene = "C1", ExchangeRate = 40, AmountToPay = 984, TotalAmountToPay = 984, IVAWithholdingAmount = 120, IVAWithholdingNumber = "20260100000001",
                PaymentDetailed = [new() { NroUnico = 1, TipoDoc = "10", DocumentAmount = 1000, AmountToPay = 984, IVAWithholdingAmount = 120 }],
                PaymentInstruments = [new() { TipoIns = 6, Amount = 384, ReferentialAmount = 9.6m, ExchangeRate = 40, OriginalExchangeRate = 40 }, new() { TipoIns = 0, Amount = 480 }],
            };

            // Same payment as in the payable test, here on SAACXC and SACLIE, and the same 16 /
            // 0.4 results are expected.
            var (paymentNroUnico, _, _, success, _) = await db.Get<ISAACXCRepository>().RegisterDocumentsPay(payData, null!);

            Assert.True(success);
            Assert.Equal([(16m, 0.4m), (16m, 0.4m)], db.Query(ctx => ctx.SAACXC.Where(e => e.NroUnico <= 2).OrderBy(e => e.NroUnico).AsEnumerable().Select(e => (e.Saldo, e.SaldoMEx)).ToList()));
            Assert.Equal(16m, db.Query(ctx => ctx.SAACXC.Find(paymentNroUnico)!.SaldoAct));
            // Client Saldo 1000 - 984 = 16, and PagosA 400 - 384 = 16.
            Assert.Equal((16m, 16m), db.Query(ctx => ctx.SACLIE.Where(e => e.CodClie == "C1").AsEnumerable().Select(e => (e.Saldo, e.PagosA)).Single()));
        }

        [Fact]
        public async Task GetInvoicesDetail_OfAPayableWithoutPurchase_TakesThePayablesOwnFields()
        {
            using var db = new Db();
            db.Seed(
                new SAPROVEntity { CodProv = "P1", Represent = "Luis" },
                new SAACXPEntity
                {
                    NroUnico = 1, TipoCXP = "20", CodProv = "P1", NumeroD = "D-1", NroCtrol = "00-1", Document = "N/D", ID3 = "J-1",
                    Descrip = "Proveedor", Notas1 = "nota", FechaE = new(2026, 1, 2), FechaI = new(2026, 1, 1), FechaV = new(2026, 2, 1),
                    CodOper = "OP1", Factor = 40, Monto = 1160, TExento = 0, BaseImpo = 1000, MtoTax = 160,
                });

            // With no SACOMP row for D-1, the detail has to be built from the SAACXP row alone.
            var (detail, success, _) = await db.Get<ISAACXPRepository>().GetInvoicesDetail(1);

            Assert.True(success);
            // Detalle comes from Document, and RepresentateProveedor from the provider's Represent
            // (Luis).
            Assert.Equal(("20", "D-1", "00-1", "N/D", "J-1", "Proveedor", "Luis", "nota", "OP1"),
                (detail.TipoDoc, detail.NumeroD, detail.NroCtrol, detail.Detalle, detail.ID3, detail.DescripProveedor, detail.RepresentateProveedor, detail.Nota1, detail.CodOper));
            Assert.Equal((new DateTime(2026, 1, 2), new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)), (detail.Posteo, detail.Emision, detail.Vence));
            // Subtotal takes Monto 1160 and TGravable takes BaseImpo 1000. Discounts and freight
            // have no source here, so they come back as 0.
            Assert.Equal((40m, 1160m, 0m, 0m, 0m, 0m, 1000m, 160m),
                (detail.Factor, detail.Subtotal, detail.PrimerDescto, detail.SegundoDescto, detail.Fletes, detail.TExento, detail.TGravable, detail.MtoTax));
            // Without a purchase there are no lines or instruments, yet both lists come back empty
            // rather than null.
            Assert.Empty(detail.Items);
            Assert.Empty(detail.PaymentInstruments);
        }

        [Fact]
        public async Task GetInvoicesDetail_OfAReceivableWithoutSale_TakesTheReceivablesOwnFieldsAndTheClients()
        {
            using var db = new Db();
            db.Seed(
                new SACLIEEntity { CodClie = "C1", ID3 = "V-1", Descrip = "Cliente", Represent = "Luis" },
                new SAACXCEntity
                {
                    NroUnico = 1, TipoCXC = "20", CodClie = "C1", NumeroD = "D-1", Document = "N/D", Notas1 = "nota",
                    FechaE = new(2026, 1, 2), FechaI = new(2026, 1, 1), FechaV = new(2026, 2, 1),
                    CodOper = "OP1", Factor = 40, Monto = 1160, TExento = 0, BaseImpo = 1000, MtoTax = 160,
                });

            // With no SAFACT row, the receivable is read alone, together with its client.
            var (detail, success, _) = await db.Get<ISAACXCRepository>().GetInvoicesDetail(1);

            Assert.True(success);
            // ID3 V-1 and DescripProveedor Cliente come from the client, because the seeded
            // receivable sets neither.
            Assert.Equal(("20", "D-1", "N/D", "V-1", "Cliente", "Luis", "nota", "OP1"),
                (detail.TipoDoc, detail.NumeroD, detail.Detalle, detail.ID3, detail.DescripProveedor, detail.RepresentateProveedor, detail.Nota1, detail.CodOper));
            Assert.Equal((new DateTime(2026, 1, 2), new DateTime(2026, 1, 1), new DateTime(2026, 2, 1)), (detail.Posteo, detail.Emision, detail.Vence));
            Assert.Equal((40m, 1160m, 0m, 0m, 0m, 0m, 1000m, 160m),
                (detail.Factor, detail.Subtotal, detail.PrimerDescto, detail.SegundoDescto, detail.Fletes, detail.TExento, detail.TGravable, detail.MtoTax));
            Assert.Empty(detail.Items);
            Assert.Empty(detail.PaymentInstruments);
        }

        [Fact]
        public async Task GetInvoicesDetail_OfAnUnknownDocument_FailsWithAMessage()
        {
            using var db = new Db();

            // NroUnico 9 on an empty database exercises the not-found path of both repositories.
            var payable = await db.Get<ISAACXPRepository>().GetInvoicesDetail(9);
            var receivable = await db.Get<ISAACXCRepository>().GetInvoicesDetail(9);

            // Not found is reported as a null detail with a false flag, not as an exception, and
            // the message is never empty.
            Assert.Equal((null, false), (payable.Item1, payable.Item2));
            Assert.NotEmpty(payable.Item3);
            Assert.Equal((null, false), (receivable.Item1, receivable.Item2));
            Assert.NotEmpty(receivable.Item3);
        }
    }
}
