using Autofac;
using Entities.APPDtos;
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.BankRepository;
using Repository.DBContextFolder;
using Repository.SACORRELSISRepository;
using Repository.SAESTARepository;
using Repository.SBBANCRepository;
using System.Data;

namespace Repository.SAACXCRepository
{
    /// <summary>
    /// Implements ISAACXCRepository without keeping per-call state: each method builds its own
    /// scope, context and, for writes, transaction from the injected root scope.
    /// </summary>
    public class SAACXCRepository : ISAACXCRepository
    {
        /// <summary>
        /// Parent lifetime scope. Each method calls BeginLifetimeScope on it, so the
        /// ApplicationDbContext it resolves is disposed with that child scope when the method
        /// returns.
        /// </summary>
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// Supplies the next document number for a named counter such as PrxRecibo, PrxNotaDb,
        /// PrxNotaCr or PrxNotaCrNoI. The write methods call it before building the record that
        /// carries the number.
        /// </summary>
        private readonly ISACORRELSISRepository _sacorrelsisRepository;
        /// <summary>
        /// Looked up by an instrument's Clase to find the bank a payment goes to. Both a failed
        /// lookup and an empty result abort the whole registration.
        /// </summary>
        private readonly ISBBANCRepository _sbbancRepository;
        /// <summary>
        /// Records the movement from the given account into the bank for each bank-bound
        /// instrument. Its success flag decides whether the surrounding registration goes on or
        /// rolls back.
        /// </summary>
        private readonly IBankRepository _bankRepository;

        /// <summary>
        /// Stores the root scope and the repositories the write methods use for document counters
        /// and bank movements.
        /// </summary>
        public SAACXCRepository(
            ILifetimeScope scope,
            ISAESTARepository saestaRepository,
            ISACORRELSISRepository sacorrelsisRepository,
            ISBBANCRepository sbbancRepository,
            IBankRepository bankRepository
            )
        {
            _scope = scope;
            _sacorrelsisRepository = sacorrelsisRepository;
            _sbbancRepository = sbbancRepository;
            _bankRepository = bankRepository;
        }

        /// <summary>
        /// Lists a client's documents of types 10, 20, 60 and 70 that still have Saldo above zero,
        /// for choosing what to pay. On success the tuple is (rows, true, empty); on any exception
        /// it is (null, false, message), so callers must test the flag before reading the
        /// collection.
        /// </summary>
        public async Task<(ICollection<InvoicesToPayDto>, bool, string)> GetInvoicesToPayByCodClie(string codClie)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // The CASE puts a type label before the number, so a type 20 record
                        // numbered 00045 reads 'N/D 00045'. The derived table SIF sums Precio over
                        // SAITEMFAC rows with TipoFac 'A' that are services and not exempt,
                        // grouped by NumeroD, and it joins on NumeroD alone. A document with no
                        // such lines gets 0.00 through ISNULL; one with lines of 100 and 50 gets
                        // 150. Column aliases must match InvoicesToPayDto property names, because
                        // SqlQueryRaw maps columns by name.
                        var query = @"
SELECT SC.NroUnico,
      (CASE TipoCxc WHEN '10' THEN 'FAC '
	    	  	    WHEN '20' THEN 'N/D ' 
					WHEN '60' THEN 'GIR ' 
					WHEN '70' THEN 'CUO ' END) + SC.NumeroD AS NumeroD,
	   SC.FechaE As Emision,
	   SC.FechaV As Vence,
	   SC.TipoCXC AS TipoDoc,
	   SC.Saldo,
	   SC.TExento,
	   SC.BaseImpo,
	   ISNULL(SIF.BaseImpoServicios, 0.00) AS BaseImpoServicios,
	   SC.MtoTax,
	   SC.RetenIVA,
	   SC.Factor
FROM SAACXC SC
LEFT JOIN (SELECT SUM(Precio) BaseImpoServicios, NumeroD 
		   FROM SAITEMFAC
		   WHERE TipoFac = 'A'
		   AND EsServ = 1
		   AND EsExento = 0
		   GROUP BY NumeroD) SIF
		   ON SIF.NumeroD = SC.NumeroD
WHERE TipoCxc IN ('10', '20', '60', '70')
AND Saldo > 0
AND CodClie = @p0
";


                        // codClie is bound as the value of @p0, so EF Core sends it as a
                        // DbParameter and does not splice it into the SQL text.
                        var rawInvoicesToPay = await dbContext.Database.SqlQueryRaw<InvoicesToPayDto>(query, codClie).ToListAsync();


                        return (rawInvoicesToPay, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        // On failure the collection is null. The message comes from the inner
                        // exception when there is one.
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a standalone advance from a client as one type 50 record that stays fully open
        /// for later use. It also writes one SAIPACXC line per instrument and, when codCta is
        /// given, one bank movement for each instrument that names a bank. The client's PagosA
        /// grows by the total and its Saldo is left as is. Returns the new NroUnico, or 0 with the
        /// error message after rolling back.
        /// </summary>
        public async Task<(int, bool, string)> RegisterAdvancePay(CxCAdvancePayDto advancePayData, string codCta)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // Loaded as a tracked entity, so the later PagosA change is written by
                            // SaveChanges. If no client matches, client is null; reading
                            // client.Saldo while building the record then throws, and the catch
                            // turns that into a rollback and a failed tuple.
                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == advancePayData.CodBene);
                            string correlCod = string.Empty;


                            // The counter depends on whether instruments came with the advance.
                            // With at least one instrument, PrxRecibo numbers the record; with an
                            // empty list, PrxNotaCrNoI does. A null PaymentInstruments list throws
                            // here and the call rolls back.
                            if (advancePayData.PaymentInstruments.Count > 0)
                            {
                                correlCod = await _sacorrelsisRepository.GetNextCorrel("PrxRecibo");
                            }
                            else
                            {
                                correlCod = await _sacorrelsisRepository.GetNextCorrel("PrxNotaCrNoI");
                            }


                            // The record starts fully open: Monto, Saldo and SaldoOrg equal
                            // TotalAmount, and MontoMEx and SaldoMEx divide it by ExchangeRate, so
                            // 3650 at 36.5 gives 100. A zero rate throws and rolls back.
                            // Instrument amounts are bucketed by TipoIns: 0 into CancelE, 1 to 3
                            // into CancelT, 5 into CancelC and 6 into CancelA. With amounts 100
                            // (type 0), 50 (type 2) and 30 (type 4), CancelE is 100, CancelT is 50
                            // and the 30 lands in no column. SaldoAct copies the client's current
                            // Saldo, which this method leaves unchanged.
                            var advancePayOperation = new SAACXCEntity
                            {
                                NumeroD = correlCod,
                                MontoNeto = advancePayData.TotalAmount,
                                TExento = advancePayData.TotalAmount,
                                CodClie = advancePayData.CodBene,
                                FechaI = DateTime.Now,
                                FechaE = advancePayData.OperationDate,
                                FechaR = DateTime.Now,
                                FechaT = DateTime.Now,
                                FechaV = DateTime.Now,
                                CodEsta = advancePayData.CodEsta,
                                CodUsua = advancePayData.CodUsua,
                                CodOper = advancePayData.CodOper,
                                CodVend = advancePayData.CodVend,
                                Document = advancePayData.DocumentDetail,
                                TipoCXC = "50",
                                CancelE = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 0).Sum(e => e.Amount),
                                CancelT = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 1 || e.TipoIns == 2 || e.TipoIns == 3).Sum(e => e.Amount),
                                CancelC = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 5).Sum(e => e.Amount),
                                CancelA = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 6).Sum(e => e.Amount),
                                Monto = advancePayData.TotalAmount,
                                MontoMEx = advancePayData.TotalAmount / advancePayData.ExchangeRate,
                                Saldo = advancePayData.TotalAmount,
                                SaldoMEx = advancePayData.TotalAmount / advancePayData.ExchangeRate,
                                SaldoAct = client.Saldo,
                                SaldoOrg = advancePayData.TotalAmount,
                                Factor = advancePayData.ExchangeRate,
                                EsUnPago = 0,
                                FromTran = 1,
                                Notas1 = advancePayData.Note1,
                                Notas2 = advancePayData.Note2,
                                Notas3 = advancePayData.Note3,
                                Notas4 = advancePayData.Note4,
                                Notas5 = advancePayData.Note5,
                                Notas6 = advancePayData.Note6,
                                Notas7 = advancePayData.Note7,
                                Notas8 = advancePayData.Note8,
                                Notas9 = advancePayData.Note9,
                                Notas10 = advancePayData.Note10,
                            };


                            // Saved on its own before the instrument lines, because those lines
                            // (as NroPpal) and the return value read advancePayOperation.NroUnico
                            // after this save.
                            dbContext.SAACXC.Add(advancePayOperation);
                            await dbContext.SaveChangesAsync();


                            // Instrument lines are collected here and added to the context only
                            // after the loop, so a bank failure partway through leaves none of
                            // them tracked.
                            List<SAIPACXCEntity> pagUnicoOperation = new List<SAIPACXCEntity>();


                            foreach (var paymentInstrument in advancePayData.PaymentInstruments)
                            {
                                // Factor and MontoMEx follow one rule keyed on
                                // OriginalExchangeRate. Above 1, the line stores the current
                                // ExchangeRate and the instrument's ReferentialAmount; at 1 or
                                // below, it stores OriginalExchangeRate itself and a MontoMEx of
                                // 0. For example, original 36 and current 36.5 give Factor 36.5,
                                // while original 1 gives Factor 1 and no reference amount.
                                pagUnicoOperation.Add(new SAIPACXCEntity
                                {
                                    NroPpal = advancePayOperation.NroUnico,
                                    CodTarj = paymentInstrument.CodTarj,
                                    Refere = paymentInstrument.Refere,
                                    Descrip = paymentInstrument.Descrip,
                                    TipoPag = paymentInstrument.TipoIns,
                                    TipoTra = 0,
                                    FechaE = paymentInstrument.FechaE,
                                    Monto = paymentInstrument.Amount,
                                    Impuesto = 0,
                                    RetencT = 0,
                                    Factor = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate,
                                    MontoMEx = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ReferentialAmount : 0,
                                });


                                // A bank movement is made only when the caller passes an account
                                // code and the instrument names a bank in Clase. Otherwise the
                                // instrument is recorded in SAIPACXC alone.
                                if (codCta != null && !string.IsNullOrEmpty(paymentInstrument.Clase))
                                {
                                    var (bank, bankLookupOk, bankLookupMsgError) = await _sbbancRepository.GetByCodBanc(paymentInstrument.Clase);


                                    // A failed lookup and a successful lookup that finds no bank
                                    // end in the same exception. Either way a missing bank aborts
                                    // the whole advance and rolls back the record already saved
                                    // through this context.
                                    if (bankLookupOk)
                                    {
                                        if (bank == null)
                                        {
                                            throw new System.Exception("No se encontró el banco con código " + paymentInstrument.Clase + ". " + bankLookupMsgError);
                                        }


                                        // Same choice as the line's Factor. The amount sent to the
                                        // bank is Amount divided by it: 3650 with original 36 and
                                        // current 36.5 sends 100, while an instrument whose
                                        // original rate is 1 sends its Amount unchanged.
                                        decimal factor = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate;


                                        // When Refere is empty, the reference becomes FechaE
                                        // formatted as ddMMyy and padded on the left with '0' to
                                        // seven characters, so the six-digit date gains one
                                        // leading zero. For instruments with OriginalExchangeRate
                                        // above 1, the first note becomes 'Factor: x, Monto Ref.
                                        // y' with both values rounded to two places, and Note1 and
                                        // Note2 move into the next two slots. Otherwise Note1 to
                                        // Note3 pass through unchanged.
                                        var (_, registerBankOperationOk, registerBankOperationMsgRes) = await _bankRepository.TransferFromAccountToBank
                                        (
                                            codCta,
                                            bank.CodBanc,
                                            advancePayData.CodBene,
                                            advancePayData.CodUsua,
                                            client.Descrip,
                                            paymentInstrument.Amount / factor,
                                            string.IsNullOrEmpty(paymentInstrument.Refere) ? paymentInstrument.FechaE.ToString("ddMMyy").PadLeft(7, '0') : paymentInstrument.Refere,
                                            paymentInstrument.FechaE,
                                            paymentInstrument.OriginalExchangeRate > 1 ? $"Factor: {Math.Round(factor, 2)}, Monto Ref. {Math.Round(paymentInstrument.ReferentialAmount, 2)}" : advancePayData.Note1,
                                            paymentInstrument.OriginalExchangeRate > 1 ? advancePayData.Note1 : advancePayData.Note2,
                                            paymentInstrument.OriginalExchangeRate > 1 ? advancePayData.Note2 : advancePayData.Note3
                                        );


                                        // A reported failure from the bank repository is turned
                                        // into an exception, so the catch rolls back the local
                                        // transaction and returns its message.
                                        if (!registerBankOperationOk)
                                        {
                                            throw new System.Exception("Error al registrar la operación bancaria: " + registerBankOperationMsgRes);
                                        }
                                    }
                                    else
                                    {
                                        throw new System.Exception("No se encontró el banco con código " + paymentInstrument.Clase + ". " + bankLookupMsgError);
                                    }
                                }
                            }


                            // All instrument lines reach the database in one save, made after
                            // every bank movement in the loop has succeeded.
                            dbContext.SAIPACXC.AddRange(pagUnicoOperation);
                            await dbContext.SaveChangesAsync();


                            // PagosA rises by the full TotalAmount, not by the sum of the
                            // instruments, so an advance registered with no instruments still
                            // raises it. The tracked client is then marked updated and saved
                            // before the commit.
                            client.PagosA = client.PagosA + advancePayData.TotalAmount;


                            dbContext.SACLIE.Update(client);
                            await dbContext.SaveChangesAsync();


                            // The commit comes only after the header, the instrument lines and the
                            // client row are saved. An exception before this point rolls back
                            // every change made through this context.
                            await transaction.CommitAsync();


                            return (advancePayOperation.NroUnico, true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            // Rollback undoes each save made in this transaction. The tuple then
                            // carries 0 as the record number.
                            await transaction.RollbackAsync();
                            return (0, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pays one or more open documents in a single operation and returns (payment NroUnico,
        /// exchange-difference NroUnico or null, excess-advance NroUnico or null, flag, message).
        /// The steps run in a set order: an optional exchange-difference note, the type 41 payment
        /// header, an optional type 50 advance for excess money, optional withholding records, the
        /// SAPAGCXC settlement lines, the SAIPACXC instrument lines with advance consumption and
        /// bank movements, the reduction of each settled document's balance, and finally the
        /// client's Saldo. Later steps read NroUnico values produced by earlier saves, so
        /// reordering the saves breaks those links.
        /// </summary>
        public async Task<(int, int?, int?, bool, string)> RegisterDocumentsPay(CxCPayDto payData, string codCta)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            // These stay null when their branch is skipped, which tells the caller
                            // that no exchange-difference record or no excess advance was created.
                            int? exchangeDifferenceOperationNroUnico = null;
                            int? advanceOperationNroUnico = null;
                            // Tracked client row. Its Saldo and PagosA are changed in memory at
                            // several points, and each later SaveChanges writes whatever has
                            // changed so far. A missing client makes the first dereference throw
                            // and the call roll back.
                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == payData.CodBene);


                            // A positive ExchangeDifference, with ApplyExchangeDifference set,
                            // creates a fully open type 20 note numbered from PrxNotaDb. Its Saldo
                            // equals the difference, and its SaldoAct is the client balance after
                            // it, so Saldo 1000 and a difference of 50 give SaldoAct 1050. A
                            // difference of exactly zero takes neither branch.
                            if (payData.ApplyExchangeDifference && payData.ExchangeDifference > 0)
                            {
                                var debitNoteNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaDb");


                                var exchangeDifferenceOperation = new SAACXCEntity
                                {
                                    CodSucu = "00000",
                                    TipoCXC = "20",
                                    CodClie = payData.CodBene,
                                    FechaI = DateTime.Now,
                                    FechaE = payData.FechaE,
                                    FechaV = DateTime.Now,
                                    FechaR = DateTime.Now,
                                    FechaT = DateTime.Now,
                                    CodEsta = payData.CodEsta,
                                    Factor = payData.ExchangeRate,
                                    CodUsua = payData.CodUsua,
                                    CodVend = payData.CodVend,
                                    NumeroD = debitNoteNumber,
                                    Document = "N/D por dif. cambiario".ToUpper(),
                                    Monto = payData.ExchangeDifference,
                                    MontoMEx = 0,
                                    MontoNeto = payData.ExchangeDifference,
                                    Saldo = payData.ExchangeDifference,
                                    SaldoMEx = payData.ExchangeDifference / payData.ExchangeRate,
                                    SaldoOrg = payData.ExchangeDifference,
                                    SaldoAct = client.Saldo + payData.ExchangeDifference,
                                    TExento = payData.ExchangeDifference,
                                    EsUnPago = 0,
                                };


                                // Saved at once so its NroUnico exists for the detail line
                                // appended below. That line makes the settlement loop link to this
                                // note and lower its Saldo.
                                dbContext.SAACXC.Add(exchangeDifferenceOperation);
                                await dbContext.SaveChangesAsync();


                                exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;


                                // Held only in memory on the tracked client. The next SaveChanges,
                                // for the payment header, writes it.
                                client.Saldo += payData.ExchangeDifference;


                                // The debit note created for a positive difference is appended as
                                // one more detail line. The PagCXC loop below then settles it
                                // inside this same payment, bringing its Saldo to 0.
                                payData.PaymentDetailed.Add(new CxCPayDetailedDto
                                {
                                    NroUnico = exchangeDifferenceOperation.NroUnico,
                                    NumeroD = debitNoteNumber,
                                    AmountToPay = payData.ExchangeDifference,
                                    DocumentAmount = payData.ExchangeDifference,
                                    OriginalExchangeRate = payData.ExchangeRate,
                                    ActualExchangeRate = payData.ExchangeRate
                                });
                            }
                            else if (payData.ApplyExchangeDifference && payData.ExchangeDifference < 0)
                            {
                                // A negative difference creates a type 31 note numbered from
                                // PrxNotaCr whose amounts are the absolute value, so -40 gives
                                // Monto 40. The note starts with Saldo 0 because it is applied at
                                // once, below, against the selected documents.
                                var creditNoteNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaCr");


                                var exchangeDifferenceOperation = new SAACXCEntity
                                {
                                    CodSucu = "00000",
                                    TipoCXC = "31",
                                    CodClie = payData.CodBene,
                                    FechaI = DateTime.Now,
                                    FechaE = payData.FechaE,
                                    FechaV = DateTime.Now,
                                    FechaR = DateTime.Now,
                                    FechaT = DateTime.Now,
                                    CodEsta = payData.CodEsta,
                                    Factor = payData.ExchangeRate,
                                    CodUsua = payData.CodUsua,
                                    CodVend = payData.CodVend,
                                    NumeroD = creditNoteNumber,
                                    Document = "N/C por dif. cambiario".ToUpper(),
                                    Monto = payData.ExchangeDifference * -1,
                                    MontoMEx = 0,
                                    MontoNeto = payData.ExchangeDifference * -1,
                                    Saldo = 0,
                                    SaldoMEx = 0,
                                    SaldoOrg = payData.ExchangeDifference * -1,
                                    SaldoAct = client.Saldo - payData.ExchangeDifference * -1,
                                    TExento = payData.ExchangeDifference * -1,
                                    EsUnPago = 0,
                                };


                                dbContext.SAACXC.Add(exchangeDifferenceOperation);
                                await dbContext.SaveChangesAsync();


                                exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;


                                List<SAPAGCXCEntity> exchangeDifferenceOperationPagCXC = new List<SAPAGCXCEntity>();


                                // Each detail gets its own share of the difference:
                                // ReferentialAmountToPay times the original rate, minus the same
                                // amount times the actual rate. With 100 at 36 originally and 35.6
                                // now, the share is 3600 - 3560 = 40. A detail whose two rates
                                // match gets a line of 0.
                                foreach (var payDetailed in payData.PaymentDetailed)
                                {
                                    // The description is 'N/C A' followed directly by the label
                                    // and the number. TipoDoc '10' gets the invoice label; every
                                    // other type gets the N/D label.
                                    var exchangeDifferenceDescrip = "N/C A";


                                    var paymentExchangeDifferenceAmount = (payDetailed.ReferentialAmountToPay * payDetailed.OriginalExchangeRate) - (payDetailed.ReferentialAmountToPay * payDetailed.ActualExchangeRate);


                                    if (payDetailed.TipoDoc == "10")
                                    {
                                        exchangeDifferenceDescrip = exchangeDifferenceDescrip + "FACTURA NRO. " + payDetailed.NumeroD;
                                    }
                                    else
                                    {
                                        exchangeDifferenceDescrip = exchangeDifferenceDescrip + "N/D NRO. " + payDetailed.NumeroD;
                                    }


                                    // Settlement line under the credit note (NroPpal) that points
                                    // at the paid document (NroRegi). It carries the share as
                                    // Monto, with all tax fields at zero.
                                    exchangeDifferenceOperationPagCXC.Add(new SAPAGCXCEntity
                                    {
                                        CodClie = payData.CodBene,
                                        NroPpal = exchangeDifferenceOperation.NroUnico,
                                        NroRegi = payDetailed.NroUnico,
                                        TipoCXC = payDetailed.TipoDoc,
                                        MontoDocA = payDetailed.DocumentAmount,
                                        Monto = paymentExchangeDifferenceAmount,
                                        Comision = 0,
                                        NumeroD = payDetailed.NumeroD,
                                        Descrip = exchangeDifferenceDescrip,
                                        FechaE = payData.FechaE,
                                        FechaO = DateTime.Now,
                                        EsReten = 0,
                                        BaseReten = 0,
                                        CodOper = payData.CodOper,
                                        BaseImpo = 0,
                                        TExento = 0,
                                        MtoTax = 0,
                                        RetenIVA = 0
                                    });


                                    // Lowers the detail's AmountToPay by its share, so 3600
                                    // becomes 3560 in the example and the payment's own settlement
                                    // line later covers only the rest. This changes the caller's
                                    // payData object in place.
                                    payDetailed.AmountToPay = payDetailed.AmountToPay - paymentExchangeDifferenceAmount;
                                }


                                // The credit-note lines are saved as one batch before the
                                // documents they settle are lowered.
                                dbContext.SAPAGCXC.AddRange(exchangeDifferenceOperationPagCXC);
                                await dbContext.SaveChangesAsync();


                                // Each settled document loses the share from Saldo and the share
                                // divided by its own Factor from SaldoMEx, so 40 against Factor 36
                                // removes about 1.11 in reference terms. A NroRegi with no
                                // matching record is skipped without error.
                                foreach (var pay in exchangeDifferenceOperationPagCXC)
                                {
                                    var doc = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);


                                    if (doc != null)
                                    {
                                        doc.Saldo = doc.Saldo - pay.Monto;
                                        doc.SaldoMEx = doc.SaldoMEx - (pay.Monto / doc.Factor);
                                        dbContext.SAACXC.Update(doc);
                                    }
                                }


                                await dbContext.SaveChangesAsync();


                                // Subtracting the difference times -1 lowers the client's Saldo by
                                // its absolute value, taking 1000 down to 960 for -40. This
                                // matches the SaldoAct already written on the note.
                                client.Saldo -= payData.ExchangeDifference * -1;


                                dbContext.SACLIE.Update(client);
                                await dbContext.SaveChangesAsync();
                            }


                            // Payment header of type 41. Its Monto is what the instruments cover
                            // after withholdings: AmountToPay 1000 with IVA withholding 120 and
                            // other withholdings 20 gives 860, and MontoMEx divides that by
                            // ExchangeRate. SaldoAct is the client balance after the full
                            // AmountToPay, taken from a Saldo that already includes any
                            // exchange-difference change. Instrument amounts go into CancelE,
                            // CancelT, CancelC and CancelA by TipoIns, as in RegisterAdvancePay.
                            var paymentOperationCXC = new SAACXCEntity
                            {
                                CodSucu = "00000",
                                TipoCXC = "41",
                                CodClie = payData.CodBene,
                                FechaI = DateTime.Now,
                                FechaE = payData.FechaE,
                                FechaR = DateTime.Now,
                                FechaV = DateTime.Now,
                                FechaT = DateTime.Now,
                                BaseImpo = payData.TaxBase,
                                CodEsta = payData.CodEsta,
                                CodUsua = payData.CodUsua,
                                CodVend = payData.CodVend,
                                NumeroD = payData.NumeroD,
                                Document = payData.Document,
                                Monto = payData.AmountToPay - (payData.IVAWithholdingAmount + payData.WithholdingAmount),
                                MontoMEx = (payData.AmountToPay - (payData.IVAWithholdingAmount + payData.WithholdingAmount)) / payData.ExchangeRate,
                                CodOper = payData.CodOper,
                                Factor = payData.ExchangeRate,
                                MontoNeto = payData.AmountToPay - (payData.IVAWithholdingAmount + payData.WithholdingAmount),
                                RetenIVA = payData.PaymentDetailed.Sum(e => e.IVAWithholdingAmount),
                                SaldoAct = client.Saldo - payData.AmountToPay,
                                TExento = payData.ExemptAmount,
                                EsUnPago = 1,
                                EsReten = 0,
                                FromTran = 1,
                                CancelE = payData.PaymentInstruments.Where(e => e.TipoIns == 0).Sum(e => e.Amount),
                                CancelT = payData.PaymentInstruments.Where(e => e.TipoIns == 1 || e.TipoIns == 2 || e.TipoIns == 3).Sum(e => e.Amount),
                                CancelC = payData.PaymentInstruments.Where(e => e.TipoIns == 5).Sum(e => e.Amount),
                                CancelA = payData.PaymentInstruments.Where(e => e.TipoIns == 6).Sum(e => e.Amount),
                                Notas1 = payData.Note1,
                                Notas2 = payData.Note2,
                                Notas3 = payData.Note3,
                                Notas4 = payData.Note4,
                                Notas5 = payData.Note5,
                                Notas6 = payData.Note6,
                                Notas7 = payData.Note7,
                                Notas8 = payData.Note8,
                                Notas9 = payData.Note9,
                                Notas10 = payData.Note10,
                            };


                            // Saved alone to obtain NroUnico. The withholding records use it as
                            // NroRegi, and the settlement and instrument lines use it as NroPpal.
                            dbContext.SAACXC.Add(paymentOperationCXC);
                            await dbContext.SaveChangesAsync();


                            int paymentOperationNroUnico = paymentOperationCXC.NroUnico;


                            #region Advance Payments Operations


                            // An excess advance is made only when the caller asks for one and the
                            // instruments add up to more than TotalAmountToPay. The excess itself
                            // is measured against AmountToPay and rounded to two places, so 1100
                            // in instruments against 1000 gives 100.
                            if (payData.GenerateAdvancesForExcessPayments && payData.PaymentInstruments.Sum(e => e.Amount) > payData.TotalAmountToPay)
                            {
                                var advancePayNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaCrNoI");


                                var diferenciaTotalPagosMenosDocumentosSeleccionados = Math.Round(payData.PaymentInstruments.Sum(e => e.Amount) - payData.AmountToPay, 2);


                                // Reference value of the excess at the payment rate: 100 at 36 is
                                // about 2.78.
                                var referentialExcessAmount = diferenciaTotalPagosMenosDocumentosSeleccionados / payData.ExchangeRate;


                                // Open type 50 record numbered from PrxNotaCrNoI, with Saldo equal
                                // to the excess. GetAdvancesByCodClie counts it, and later
                                // payments can consume it through TipoIns 6 instruments. Factor is
                                // rebuilt as the excess divided by its reference value, which
                                // returns ExchangeRate up to decimal rounding. An excess that
                                // rounds to 0 makes that division throw and rolls everything back.
                                var advancePayOperation = new SAACXCEntity
                                {
                                    CodSucu = "00000",
                                    TipoCXC = "50",
                                    CodClie = payData.CodBene,
                                    FechaI = DateTime.Now,
                                    FechaE = payData.FechaE,
                                    FechaV = DateTime.Now,
                                    FechaR = DateTime.Now,
                                    FechaT = DateTime.Now,
                                    CodEsta = payData.CodEsta,
                                    Factor = diferenciaTotalPagosMenosDocumentosSeleccionados / referentialExcessAmount,
                                    CodUsua = payData.CodUsua,
                                    CodVend = payData.CodVend,
                                    NumeroD = advancePayNumber,
                                    Document = $"N/C excedente op. {paymentOperationCXC.NumeroD}",
                                    Monto = diferenciaTotalPagosMenosDocumentosSeleccionados,
                                    MontoMEx = referentialExcessAmount,
                                    MontoNeto = diferenciaTotalPagosMenosDocumentosSeleccionados,
                                    Saldo = diferenciaTotalPagosMenosDocumentosSeleccionados,
                                    SaldoMEx = referentialExcessAmount,
                                    SaldoOrg = diferenciaTotalPagosMenosDocumentosSeleccionados,
                                    SaldoAct = client.Saldo,
                                    TExento = diferenciaTotalPagosMenosDocumentosSeleccionados,
                                    FromTran = 1,
                                    EsUnPago = 0,
                                };


                                // PagosA rises by the excess in memory and is written along with
                                // the advance in the next save.
                                client.PagosA += diferenciaTotalPagosMenosDocumentosSeleccionados;


                                dbContext.SAACXC.Add(advancePayOperation);
                                await dbContext.SaveChangesAsync();


                                advanceOperationNroUnico = advancePayOperation.NroUnico;
                            }


                            #endregion


                            #region Iva Withholdings


                            // The empty instance exists even without IVA withholding, because the
                            // settlement loop reads its NroUnico. It joins the context only when
                            // IVAWithholdingAmount is above 0.
                            var paymentOperationIVAWithholding = new SAACXCEntity();

                            // Type 81 record for the IVA withholding, linked to the payment
                            // through NroRegi. It uses the caller's withholding number for both
                            // NumeroD and NumeroT, and FechaR comes from IVAWithholdingDate.
                            // Factor is fixed at 1, and SaldoAct is the client Saldo minus the
                            // withheld amount, before the client Saldo is lowered by the payment.
                            // Its Document starts with 'RETEN', which GetAccountState relies on to
                            // convert it with the settled document's rate.
                            if (payData.IVAWithholdingAmount > 0)
                            {
                                paymentOperationIVAWithholding.NroRegi = paymentOperationNroUnico;
                                paymentOperationIVAWithholding.CodSucu = "00000";
                                paymentOperationIVAWithholding.TipoCXC = "81";
                                paymentOperationIVAWithholding.CodClie = payData.CodBene;
                                paymentOperationIVAWithholding.FechaI = DateTime.Now;
                                paymentOperationIVAWithholding.FechaE = payData.FechaE;
                                paymentOperationIVAWithholding.FechaR = payData.IVAWithholdingDate;
                                paymentOperationIVAWithholding.FechaV = DateTime.Now;
                                paymentOperationIVAWithholding.FechaT = DateTime.Now;
                                paymentOperationIVAWithholding.CodEsta = payData.CodEsta;
                                paymentOperationIVAWithholding.CodUsua = payData.CodUsua;
                                paymentOperationIVAWithholding.CodVend = payData.CodVend;
                                paymentOperationIVAWithholding.NumeroD = payData.IVAWithholdingNumber;
                                paymentOperationIVAWithholding.NumeroT = payData.IVAWithholdingNumber;
                                paymentOperationIVAWithholding.Document = $"RETEN. IVA: {payData.IVAWithholdingNumber}";
                                paymentOperationIVAWithholding.BaseImpo = payData.TaxBase;
                                paymentOperationIVAWithholding.TExento = payData.ExemptAmount;
                                paymentOperationIVAWithholding.Monto = payData.IVAWithholdingAmount;
                                paymentOperationIVAWithholding.MontoNeto = payData.IVAWithholdingAmount;
                                paymentOperationIVAWithholding.RetenIVA = payData.IVAWithholdingAmount;
                                paymentOperationIVAWithholding.CodOper = payData.CodOper;
                                paymentOperationIVAWithholding.Factor = 1;
                                paymentOperationIVAWithholding.SaldoAct = client.Saldo - payData.IVAWithholdingAmount;
                                paymentOperationIVAWithholding.EsUnPago = 0;
                                paymentOperationIVAWithholding.EsReten = 1;
                                paymentOperationIVAWithholding.FromTran = 1;
                                paymentOperationIVAWithholding.Notas1 = payData.Note1;
                                paymentOperationIVAWithholding.Notas2 = payData.Note2;
                                paymentOperationIVAWithholding.Notas3 = payData.Note3;
                                paymentOperationIVAWithholding.Notas4 = payData.Note4;
                                paymentOperationIVAWithholding.Notas5 = payData.Note5;
                                paymentOperationIVAWithholding.Notas6 = payData.Note6;
                                paymentOperationIVAWithholding.Notas7 = payData.Note7;
                                paymentOperationIVAWithholding.Notas8 = payData.Note8;
                                paymentOperationIVAWithholding.Notas9 = payData.Note9;
                                paymentOperationIVAWithholding.Notas10 = payData.Note10;


                                dbContext.SAACXC.Add(paymentOperationIVAWithholding);
                            }


                            #endregion


                            #region Income Withholdings


                            var paymentOperationIncomeWithholding = new SAACXCEntity();


                            // Type 31 record for the other withholdings, linked to the payment
                            // through NroRegi and reusing the payment's NumeroD. Its Document,
                            // 'RETENCIONES', also matches the 'RETEN%' test in GetAccountState.
                            // Like the IVA record it has Factor 1, and it is written together with
                            // that record in the next save.
                            if (payData.WithholdingAmount > 0)
                            {
                                paymentOperationIncomeWithholding.NroRegi = paymentOperationNroUnico;
                                paymentOperationIncomeWithholding.CodSucu = "00000";
                                paymentOperationIncomeWithholding.TipoCXC = "31";
                                paymentOperationIncomeWithholding.CodClie = payData.CodBene;
                                paymentOperationIncomeWithholding.FechaI = DateTime.Now;
                                paymentOperationIncomeWithholding.FechaE = payData.FechaE;
                                paymentOperationIncomeWithholding.FechaR = DateTime.Now;
                                paymentOperationIncomeWithholding.FechaV = DateTime.Now;
                                paymentOperationIncomeWithholding.FechaT = DateTime.Now;
                                paymentOperationIncomeWithholding.CodEsta = payData.CodEsta;
                                paymentOperationIncomeWithholding.CodUsua = payData.CodUsua;
                                paymentOperationIncomeWithholding.CodVend = payData.CodVend;
                                paymentOperationIncomeWithholding.NumeroD = payData.NumeroD;
                                paymentOperationIncomeWithholding.Document = "RETENCIONES";
                                paymentOperationIncomeWithholding.BaseImpo = payData.TaxBase;
                                paymentOperationIncomeWithholding.TExento = payData.ExemptAmount;
                                paymentOperationIncomeWithholding.Monto = payData.WithholdingAmount;
                                paymentOperationIncomeWithholding.MontoNeto = payData.WithholdingAmount;
                                paymentOperationIncomeWithholding.RetenIVA = payData.WithholdingAmount;
                                paymentOperationIncomeWithholding.CodOper = payData.CodOper;
                                paymentOperationIncomeWithholding.Factor = 1;
                                paymentOperationIncomeWithholding.SaldoAct = client.Saldo - payData.WithholdingAmount;
                                paymentOperationIncomeWithholding.EsUnPago = 0;
                                paymentOperationIncomeWithholding.EsReten = 1;
                                paymentOperationIncomeWithholding.FromTran = 1;
                                paymentOperationIncomeWithholding.Notas1 = payData.Note1;
                                paymentOperationIncomeWithholding.Notas2 = payData.Note2;
                                paymentOperationIncomeWithholding.Notas3 = payData.Note3;
                                paymentOperationIncomeWithholding.Notas4 = payData.Note4;
                                paymentOperationIncomeWithholding.Notas5 = payData.Note5;
                                paymentOperationIncomeWithholding.Notas6 = payData.Note6;
                                paymentOperationIncomeWithholding.Notas7 = payData.Note7;
                                paymentOperationIncomeWithholding.Notas8 = payData.Note8;
                                paymentOperationIncomeWithholding.Notas9 = payData.Note9;
                                paymentOperationIncomeWithholding.Notas10 = payData.Note10;


                                dbContext.SAACXC.Add(paymentOperationIncomeWithholding);
                            }


                            #endregion


                            // One save writes whichever withholding records were added, so their
                            // NroUnico values exist before the settlement lines below refer to
                            // them.
                            await dbContext.SaveChangesAsync();


                            #region PagCXC


                            // Builds all settlement lines of the payment. For each detail there is
                            // one main line under the payment header, one IVA line under the IVA
                            // record when that detail withholds IVA, and one line per Withholdings
                            // entry under the other withholding record.
                            List<SAPAGCXCEntity> sapagcxc = new List<SAPAGCXCEntity>();


                            foreach (var payDetailed in payData.PaymentDetailed)
                            {
                                var description = string.Empty;


                                // A detail counts as a full PAGO when the amount paid equals the
                                // document amount, and as an ABONO otherwise. The comparison uses
                                // AmountToPay after any exchange-difference reduction, so 3600
                                // lowered to 3560 against a 3600 document reads as ABONO.
                                if (payDetailed.AmountToPay == payDetailed.DocumentAmount)
                                {
                                    description = "PAGO A ";
                                }
                                else
                                {
                                    description = "ABONO A ";
                                }


                                if (payDetailed.TipoDoc == "10")
                                {
                                    description = description + "FACTURA NRO. " + payDetailed.NumeroD;
                                }
                                else
                                {
                                    description = description + "N/D NRO. " + payDetailed.NumeroD;
                                }


                                // The main line's Monto is the detail amount less that detail's
                                // own withholdings, 1000 - 120 - 20 = 860, so the part covered by
                                // withholding lines is not counted twice against the document.
                                sapagcxc.Add(new SAPAGCXCEntity
                                {
                                    CodClie = payData.CodBene,
                                    NroPpal = paymentOperationCXC.NroUnico,
                                    NroRegi = payDetailed.NroUnico,
                                    TipoCXC = payDetailed.TipoDoc,
                                    MontoDocA = payDetailed.DocumentAmount,
                                    Monto = payDetailed.AmountToPay - (payDetailed.IVAWithholdingAmount + payDetailed.WithholdingAmount),
                                    Comision = 0,
                                    NumeroD = payDetailed.NumeroD,
                                    Descrip = description,
                                    FechaE = payData.FechaE,
                                    FechaO = DateTime.Now,
                                    EsReten = 0,
                                    BaseReten = 0,
                                    CodOper = payData.CodOper,
                                    BaseImpo = 0,
                                    TExento = 0,
                                    MtoTax = 0,
                                    RetenIVA = 0
                                });


                                // The IVA share of this document becomes a separate line under the
                                // IVA record, flagged EsReten 1. Once all lines are applied, the
                                // document's Saldo has dropped by the full 1000.
                                if (payDetailed.IVAWithholdingAmount > 0)
                                {
                                    sapagcxc.Add(new SAPAGCXCEntity
                                    {
                                        CodClie = payData.CodBene,
                                        NroPpal = paymentOperationIVAWithholding.NroUnico,
                                        NroRegi = payDetailed.NroUnico,
                                        TipoCXC = payDetailed.TipoDoc,
                                        MontoDocA = payDetailed.DocumentAmount,
                                        Monto = payDetailed.IVAWithholdingAmount,
                                        Comision = 0,
                                        NumeroD = payDetailed.NumeroD,
                                        Descrip = $"RETEN. IVA: {payData.IVAWithholdingNumber}",
                                        FechaE = payData.FechaE,
                                        FechaO = DateTime.Now,
                                        EsReten = 1,
                                        BaseReten = 0,
                                        CodOper = payData.CodOper,
                                        BaseImpo = 0,
                                        TExento = 0,
                                        MtoTax = 0,
                                        RetenIVA = 0
                                    });
                                }


                                // Each Withholdings entry becomes its own line under the other
                                // withholding record, with its base, code and operation. The lines
                                // for one detail add up to its AmountToPay only when the Retencion
                                // values sum to that detail's WithholdingAmount.
                                if (payDetailed.WithholdingAmount > 0)
                                {
                                    foreach (var withholding in payDetailed.Withholdings)
                                    {
                                        sapagcxc.Add(new SAPAGCXCEntity
                                        {
                                            CodClie = payData.CodBene,
                                            NroPpal = paymentOperationIncomeWithholding.NroUnico,
                                            NroRegi = payDetailed.NroUnico,
                                            TipoCXC = payDetailed.TipoDoc,
                                            MontoDocA = payDetailed.DocumentAmount,
                                            Monto = withholding.Retencion,
                                            Comision = 0,
                                            NumeroD = payDetailed.NumeroD,
                                            Descrip = withholding.Descripcion,
                                            FechaE = payData.FechaE,
                                            FechaO = DateTime.Now,
                                            EsReten = 1,
                                            BaseReten = withholding.BaseImponible,
                                            CodOper = withholding.CodOper,
                                            CodRete = withholding.Codigo,
                                            BaseImpo = 0,
                                            TExento = 0,
                                            MtoTax = 0,
                                            RetenIVA = 0
                                        });
                                    }
                                }
                            }


                            // Settlement lines are saved together. The same list is walked again
                            // after the instruments to lower each document.
                            dbContext.SAPAGCXC.AddRange(sapagcxc);
                            await dbContext.SaveChangesAsync();


                            #endregion


                            #region Pago Unico


                            // Instrument lines, all attached to the payment header through
                            // NroPpal.
                            List<SAIPACXCEntity> pagUnicoOperation = new List<SAIPACXCEntity>();


                            foreach (var paymentInstrument in payData.PaymentInstruments)
                            {


                                #region Advance pays


                                // TipoIns 6 is paid from the client's open type 50 records. It can
                                // produce several lines, one for each advance it consumes.
                                if (paymentInstrument.TipoIns == 6)
                                {
                                    // When the instrument's current rate differs from its original
                                    // rate, the difference in local value (ReferentialAmount times
                                    // the difference of the rates) is stored as a type 50 record
                                    // with zero balances: 100 in reference at 37 now and 36 before
                                    // gives 100. It is only added here and is written by the next
                                    // save. With Saldo 0, the consumption loop below does not pick
                                    // it up.
                                    if (paymentInstrument.ExchangeRate != paymentInstrument.OriginalExchangeRate)
                                    {
                                        var advancePayOperationNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaCrNoI");


                                        var montoDiferenciaCambiaria = ((paymentInstrument.ReferentialAmount * paymentInstrument.ExchangeRate) - (paymentInstrument.ReferentialAmount * paymentInstrument.OriginalExchangeRate));


                                        var advancePayOperation = new SAACXCEntity
                                        {
                                            CodSucu = "00000",
                                            TipoCXC = "50",
                                            CodClie = payData.CodBene,
                                            FechaI = DateTime.Now,
                                            FechaE = paymentInstrument.FechaE,
                                            FechaV = DateTime.Now,
                                            FechaR = DateTime.Now,
                                            FechaT = DateTime.Now,
                                            CodEsta = payData.CodEsta,
                                            Factor = paymentInstrument.ExchangeRate,
                                            CodUsua = payData.CodUsua,
                                            CodVend = payData.CodVend,
                                            NumeroD = advancePayOperationNumber,
                                            Document = "N/C por dif. cambiario".ToUpper(),
                                            Monto = montoDiferenciaCambiaria,
                                            MontoMEx = paymentInstrument.ReferentialAmount,
                                            MontoNeto = montoDiferenciaCambiaria,
                                            Saldo = 0,
                                            SaldoMEx = 0,
                                            SaldoOrg = 0,
                                            SaldoAct = client.Saldo,
                                            TExento = montoDiferenciaCambiaria,
                                            FromTran = 0,
                                            EsUnPago = 0,
                                        };


                                        dbContext.SAACXC.Add(advancePayOperation);
                                    }


                                    // Consumes advances until the instrument's reference amount,
                                    // rounded to two places, reaches zero. Each pass queries again
                                    // for any type 50 record of the client with Saldo above 0.01.
                                    // The query has no ordering, so the database decides which
                                    // advance is used first, and records saved earlier in this
                                    // call, such as an excess advance, are also candidates. If
                                    // none is left before the amount is covered, the whole payment
                                    // rolls back.
                                    while (Math.Round(paymentInstrument.ReferentialAmount, 2) > 0)
                                    {
                                        var advancePay = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.TipoCXC == "50" && e.CodClie == payData.CodBene && e.Saldo > 0.01M);


                                        if (advancePay != null)
                                        {
                                            // Takes the smaller of what remains to pay and what
                                            // the advance still holds in reference terms. With 150
                                            // to pay against advances of 100 and 80, it takes 100
                                            // and then 50, leaving 30 on the second advance.
                                            decimal montoMexToPay = paymentInstrument.ReferentialAmount;


                                            if (montoMexToPay > advancePay.SaldoMEx)
                                                montoMexToPay = advancePay.SaldoMEx;


                                            // The line names the consumed advance by its Document
                                            // and NumeroD. Its local Monto converts the reference
                                            // part at the advance's own Factor, so 100 from an
                                            // advance at 36 is 3600, while the line's Factor
                                            // follows the usual rule on the instrument's rates.
                                            pagUnicoOperation.Add(new SAIPACXCEntity
                                            {
                                                NroPpal = paymentOperationCXC.NroUnico,
                                                CodTarj = paymentInstrument.CodTarj,
                                                Descrip = advancePay.Document,
                                                TipoPag = paymentInstrument.TipoIns,
                                                Refere = advancePay.NumeroD,
                                                TipoTra = 0,
                                                FechaE = paymentInstrument.FechaE,
                                                Monto = montoMexToPay * advancePay.Factor,
                                                Impuesto = 0,
                                                RetencT = 0,
                                                Factor = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate,
                                                MontoMEx = montoMexToPay,
                                            });


                                            // The advance's reference balance, its local balance
                                            // and the client's PagosA all drop by the consumed
                                            // part at the advance's Factor. The advance is saved
                                            // on each pass so the next query sees its new Saldo.
                                            advancePay.SaldoMEx -= montoMexToPay;
                                            client.PagosA -= montoMexToPay * advancePay.Factor;
                                            advancePay.Saldo -= montoMexToPay * advancePay.Factor;


                                            // Once the reference balance rounds to zero, any local
                                            // residue left by rate rounding is cleared. Without
                                            // this, the advance would still match the Saldo > 0.01
                                            // lookup and be picked again.
                                            if (Math.Round(advancePay.SaldoMEx, 2) == 0.00M && Math.Round(advancePay.Saldo, 2) > 0.00M)
                                            {
                                                advancePay.Saldo = 0.00M;
                                            }


                                            dbContext.SAACXC.Update(advancePay);
                                            await dbContext.SaveChangesAsync();


                                            // Lowering ReferentialAmount moves the loop toward its
                                            // exit. It also changes the caller's instrument object
                                            // in place.
                                            paymentInstrument.ReferentialAmount -= montoMexToPay;
                                        }
                                        else
                                        {
                                            throw new Exception("No se encontró el documento de los anticipos.");
                                        }
                                    }
                                }
                                else
                                {
                                    // Each other instrument maps one-to-one onto a SAIPACXC line,
                                    // using the Factor and MontoMEx rule from RegisterAdvancePay.
                                    pagUnicoOperation.Add(new SAIPACXCEntity
                                    {
                                        NroPpal = paymentOperationCXC.NroUnico,
                                        CodTarj = paymentInstrument.CodTarj,
                                        Descrip = paymentInstrument.Descrip,
                                        TipoPag = paymentInstrument.TipoIns,
                                        Refere = paymentInstrument.Refere,
                                        TipoTra = 0,
                                        FechaE = paymentInstrument.FechaE,
                                        Monto = paymentInstrument.Amount,
                                        Impuesto = 0,
                                        RetencT = 0,
                                        Factor = (paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate),
                                        MontoMEx = (paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ReferentialAmount : 0),
                                    });
                                }


                                #endregion


                                // Same bank-movement step as in RegisterAdvancePay. For a TipoIns
                                // 6 instrument, the ReferentialAmount shown in the note has
                                // already been lowered by the consumption loop above.
                                if (codCta != null && !string.IsNullOrEmpty(paymentInstrument.Clase))
                                {
                                    var (bank, bankLookupOk, bankLookupMsgError) = await _sbbancRepository.GetByCodBanc(paymentInstrument.Clase);


                                    if (bankLookupOk)
                                    {
                                        if (bank == null)
                                        {
                                            throw new System.Exception("No se encontró el banco con código " + paymentInstrument.Clase + ". " + bankLookupMsgError);
                                        }


                                        decimal factor = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate;


                                        var (_, registerBankOperationOk, registerBankOperationMsgRes) = await _bankRepository.TransferFromAccountToBank
                                        (
                                            codCta,
                                            bank.CodBanc,
                                            payData.CodBene,
                                            payData.CodUsua,
                                            client.Descrip,
                                            paymentInstrument.Amount / factor,
                                            string.IsNullOrEmpty(paymentInstrument.Refere) ? paymentInstrument.FechaE.ToString("ddMMyy").PadLeft(7, '0') : paymentInstrument.Refere,
                                            paymentInstrument.FechaE,
                                            paymentInstrument.OriginalExchangeRate > 1 ? $"Factor: {Math.Round(factor, 2)}, Monto Ref. {Math.Round(paymentInstrument.ReferentialAmount, 2)}" : payData.Note1,
                                            paymentInstrument.OriginalExchangeRate > 1 ? payData.Note1 : payData.Note2,
                                            paymentInstrument.OriginalExchangeRate > 1 ? payData.Note2 : payData.Note3
                                        );


                                        if (!registerBankOperationOk)
                                        {
                                            throw new System.Exception("Error al registrar la operación bancaria: " + registerBankOperationMsgRes);
                                        }
                                    }
                                    else
                                    {
                                        throw new System.Exception("No se encontró el banco con código " + paymentInstrument.Clase + ". " + bankLookupMsgError);
                                    }
                                }
                            }


                            // Instrument lines are saved after every bank movement and advance
                            // consumption has succeeded.
                            dbContext.SAIPACXC.AddRange(pagUnicoOperation);
                            await dbContext.SaveChangesAsync();


                            // Applies each settlement line (main, IVA and other withholding) to
                            // its document: Saldo drops by Monto, and SaldoMEx drops by Monto
                            // divided by the document's Factor. An invoice of 1000 settled by
                            // lines of 860, 120 and 20 ends at 0. When one document appears in
                            // several lines, the query returns the same tracked instance, so the
                            // reductions add up before the single save that follows.
                            foreach (var pay in sapagcxc)
                            {
                                var doc = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);


                                if (doc != null)
                                {
                                    doc.Saldo = doc.Saldo - pay.Monto;
                                    doc.SaldoMEx = doc.SaldoMEx - (pay.Monto / doc.Factor);


                                    // Same residue rule as for advances above. Once SaldoMEx
                                    // rounds to 0, any leftover local Saldo is set to 0, so the
                                    // document drops out of the Saldo > 0 lists.
                                    if (Math.Round(doc.SaldoMEx, 2) == 0.00M && Math.Round(doc.Saldo, 2) > 0.00M)
                                    {
                                        doc.Saldo = 0.00M;
                                    }


                                    dbContext.SAACXC.Update(doc);
                                }
                            }


                            await dbContext.SaveChangesAsync();


                            #endregion


                            // The client's Saldo falls by the full AmountToPay, withholdings
                            // included, so 5000 becomes 4000 for a payment of 1000.
                            client.Saldo -= payData.AmountToPay;


                            dbContext.SACLIE.Update(client);
                            await dbContext.SaveChangesAsync();


                            await transaction.CommitAsync();


                            // The second and third values are null unless an exchange-difference
                            // record or an excess advance was created.
                            return (paymentOperationNroUnico, exchangeDifferenceOperationNroUnico, advanceOperationNroUnico, true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            return (0, null, null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Totals a client's open advances: type 50 records with a Saldo of at least 0.01. Each
        /// balance is rounded to two places before summing, so the totals can differ slightly from
        /// rounding the sums. With no open advances the result is (0, 0, true, empty). The cut-off
        /// here is Saldo &gt;= 0.01, while the consumption loop in RegisterDocumentsPay uses Saldo
        /// &gt; 0.01, so a record holding exactly 0.01 is counted here but not consumed there.
        /// </summary>
        public async Task<(decimal, decimal, bool, string)> GetAdvancesByCodClie(string codClie)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // The projection returns only the two rounded numbers per record. The sums
                        // are done in memory.
                        var response = await dbContext.SAACXC
                            .Where(e => e.TipoCXC == "50" && e.CodClie == codClie && e.Saldo >= 0.01M)
                            .Select(e => new
                            {
                                Balance = Math.Round(e.Saldo, 2),
                                BalanceMEx = Math.Round(e.SaldoMEx, 2)
                            })
                            .ToListAsync();


                        return (response.Sum(e => e.Balance), response.Sum(e => e.BalanceMEx), true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (0.00M, 0.00M, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the client's open documents of types 10, 20, 60 and 70, with original and current
        /// balances in both local and reference terms. Returns null and the message on failure.
        /// </summary>
        public async Task<(ICollection<PendingDocumentsDto>, bool, string)> GetDocumentsPendingToPay(string codClie)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // Dias is the number of whole days from today to FechaV: a document due in
                        // 5 days gives 5, and one 3 days overdue gives -3. SaldoOrgMEx is computed
                        // as SaldoOrg divided by the record's Factor, so 3600 at 36 gives 100,
                        // while SaldoMEx is read as stored.
                        var query = @"
SELECT NroUnico,
        (CASE TipoCxc WHEN '10' THEN 'FAC '
					 WHEN '20' THEN 'N/D ' 
					 WHEN '60' THEN 'GIR ' 
					 WHEN '70' THEN 'CUO ' END) + NumeroD AS Numero,
		Document AS Documento,
		FechaV AS Vence,
		DATEDIFF(DAY, GETDATE(), FechaV) AS Dias,
		SaldoOrg,
        SaldoOrg / Factor AS SaldoOrgMEx,
		Saldo,
		SaldoMEx
FROM SAACXC	
WHERE Saldo > 0
AND TipoCxc IN ('10','20', '60','70')
AND CodClie = @p0";


                        var rawPendingDocuments = await dbContext.Database.SqlQueryRaw<PendingDocumentsDto>(query, codClie).ToListAsync();


                        return (rawPendingDocuments, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the client's type 50 records for picking advances: every record still open plus
        /// any issued within the date range. Open records come first, ordered by descending Saldo,
        /// then by FechaE.
        /// </summary>
        public async Task<(ICollection<PendingDocumentsDto>, bool, string)> GetAdvancesPendingToTake(string codClie, DateTime dateFrom, DateTime dateTo)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // A record shows as 'ADE ' plus its number when the sum of its Cancel
                        // columns is positive, as for an advance registered with instruments in
                        // RegisterAdvancePay, and as 'N/C ' otherwise. BETWEEN includes both ends,
                        // and the OR keeps an open advance in the list however old it is.
                        var query = @"
SELECT  NroUnico, 
        IIF((CancelA + CancelE + CancelT + CancelC) > 0, 'ADE ', 'N/C ') + NumeroD AS Numero,
		Document AS Documento,
		FechaV AS Vence,
		DATEDIFF(DAY, GETDATE(), FechaV) AS Dias,
		SaldoOrg,
        SaldoOrg / Factor AS SaldoOrgMEx,
		Saldo,
		SaldoMEx
FROM SAACXC	
WHERE TipoCxc IN ('50')
AND CodClie = @p0
AND (FechaE BETWEEN @p1 AND @p2 OR Saldo > 0)
ORDER BY Saldo DESC, FechaE";


                        // The three parameters map to @p0, @p1 and @p2 in order. Both dates are
                        // passed as given, time of day included.
                        var rawPendingDocuments = await dbContext.Database.SqlQueryRaw<PendingDocumentsDto>(query, codClie, dateFrom, dateTo).ToListAsync();


                        return (rawPendingDocuments, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a running statement over the client's whole ledger, then returns an opening
        /// 'Saldo Anterior...' row followed by the rows whose issue date falls within dateFrom to
        /// dateTo. Because the SQL computes balances from the first record, the opening row can
        /// reuse the running balance of the last record before dateFrom.
        /// </summary>
        public async Task<(ICollection<AccountStateDto>, bool, string)> GetAccountState(string codClie, DateTime dateFrom, DateTime dateTo)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // DatosBase splits each record into debit and credit. Types 10 and 20 are
                        // debits at SaldoOrg, or at Monto when SaldoOrg is 0; any other type is a
                        // credit at Monto. For a record of type 81 or 31 whose Document starts
                        // with RETEN, the reference credit divides by the Factor of the type 10 or
                        // 20 document named in its first SAPAGCXC line, since those records carry
                        // Factor 1; other credits divide by their own Factor. FactorAlt reads the
                        // Factor of the record that NroRegi points to, which for withholding
                        // records is the payment header.
                        var query = @"
WITH DatosBase AS (
    SELECT
        SC.*,
        FactorAlt = (SELECT Factor FROM SAACXC WHERE NroUnico = SC.NroRegi),
        DebitoBase   = IIF(TipoCxc IN ('10','20'), IIF(SaldoOrg = 0, Monto, SaldoOrg), 0),
        DebitoBaseDs = IIF(TipoCxc IN ('10','20'), MontoMEx, 0),
        CreditoBase  = IIF(TipoCxc IN ('10','20'), 0, Monto),
        CreditoBaseDs= IIF(TipoCxc IN ('10','20'), 0, IIF(TipoCXC IN ('81','31') AND Document LIKE 'RETEN%', Monto/(SELECT Factor FROM SAACXC SC1 WHERE SC1.NumeroD = (SELECT TOP 1 NumeroD FROM SAPAGCXC Where NroPpal = SC.NroUnico) AND TipoCXC IN ('10','20')), Monto/Factor))
    FROM SAACXC SC
    WHERE CodClie = @p0
      AND Monto != 0
      AND TipoCxc NOT IN ('50','25')
)
SELECT
    NroUnico,
    NroRegi,
    TipoCxC as TipoDoc,
    CONVERT(varchar, FechaE, 3) AS Emision,
    (CASE TipoCxc
        WHEN '10' THEN 'FAC '
        WHEN '20' THEN 'N/D '
		WHEN '31' THEN 'N/C '
		WHEN '41' THEN 'PAG '
        WHEN '60' THEN 'GIR '
        WHEN '70' THEN 'CUO '
     END) + NumeroD AS Numero,
    Document AS Documento,
    CONVERT(varchar, FechaV, 3) AS Vencimiento,
    DebitoBase   AS Debitos,
    DebitoBaseDs AS DebitosDs,
    CreditoBase  AS Creditos,
    CreditoBaseDs AS CreditosDs,
    SUM(IIF(TipoCxc IN ('10','20'), DebitoBase, Monto * -1)) 
        OVER (ORDER BY FechaE, NroUnico) AS SaldoAct,
    SUM(IIF(TipoCxc IN ('10','20'), DebitoBaseDs, CreditoBaseDs * -1)) 
        OVER (ORDER BY FechaE, NroUnico) AS SaldoActDs,
    IIF(TipoCxc IN ('81','31') AND Document LIKE 'RETEN%', FactorAlt, Factor) AS Factor,
    Notas1 AS Observacion
FROM DatosBase
ORDER BY FechaE, NroUnico;
";


                        // The window SUMs, ordered by FechaE and then NroUnico, give a running
                        // balance: an invoice of 1000 followed by a payment of 400 shows 1000 and
                        // then 600. Records of types 50 and 25, and records with Monto 0, are left
                        // out of both the rows and the balances. Emision comes back as text in SQL
                        // style 3, dd/mm/yy.
                        var rawAccountState = await dbContext.Database.SqlQueryRaw<AccountStateDto>(query, codClie).ToListAsync();


                        List<AccountStateDto> finalAccountState = new List<AccountStateDto>();


                        // Rows are in date order, so the last one before dateFrom holds the
                        // balance carried into the period. DateTime.Parse reads Emision with the
                        // current culture, so the code expects a culture that reads dd/mm/yy day
                        // first. A string it cannot parse throws, and the call returns the error
                        // tuple.
                        var previousDocument = rawAccountState.LastOrDefault(e => DateTime.Parse(e.Emision) < dateFrom);


                        // Opening row with blank text fields. With no earlier record, its balances
                        // and Factor are 0.
                        finalAccountState.Add(new AccountStateDto
                        {
                            Emision = "",
                            Numero = "",
                            Documento = "Saldo Anterior...",
                            Vencimiento = "",
                            SaldoAct = (previousDocument != null) ? previousDocument.SaldoAct : 0.00M,
                            SaldoActDs = (previousDocument != null) ? previousDocument.SaldoActDs : 0.00M,
                            Factor = (previousDocument != null) ? previousDocument.Factor : 0.00M
                        });


                        // Both filters compare Emision parsed at midnight. A dateFrom with a time
                        // of day therefore moves that day's rows into the opening balance, while
                        // any time on dateTo keeps that day's rows in the period.
                        foreach (var document in rawAccountState.Where(e => DateTime.Parse(e.Emision) >= dateFrom && DateTime.Parse(e.Emision) <= dateTo).ToList())
                        {
                            finalAccountState.Add(document);
                        }


                        return (finalAccountState, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// For each open invoice, compares what its lines were worth in reference terms when issued
        /// with what the same items are worth at today's PrecioI3. Only type 10 ledger records with
        /// Saldo above 0 and FromTran 0, and with a SAFACT invoice of TipoFac 'A', are included.
        /// </summary>
        public async Task<(ICollection<InvoicesPriceRecalculationDto>, bool, string)> GetPriceRecalculation(string codClie)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        // @p0 is copied into @CodClie so the client code can be used in both the
                        // CTE and the outer filter. For each invoice, MontoOrigen sums Precio
                        // divided by Factor, and MontoActual sums PrecioI3 from the product for
                        // non-service lines or from the service for service lines; only lines with
                        // NroLineaC 0 count. A line priced 3600 at Factor 36 is worth 100 at
                        // origin, and with PrecioI3 now 110 its Diferencia is 10.
                        var query = @"
DECLARE @CodClie varchar(30) = @p0;

WITH DatosBase AS (
    SELECT SI.NumeroD,
		   SUM(SI.Precio/SF.Factor) AS MontoOrigen,
		   SUM(ISNULL(SP.PrecioI3, SV.PrecioI3)) MontoActual,
		   SUM(ISNULL(SP.PrecioI3, SV.PrecioI3)-(SI.Precio/SF.Factor)) AS Diferencia 
	FROM SAITEMFAC SI
	JOIN SAFACT SF
		ON SF.NumeroD = SI.NumeroD 
		AND SF.TipoFac = SI.TipoFac
	LEFT JOIN SAPROD SP
		ON SP.CodProd = SI.CodItem AND SI.EsServ = 0
	LEFT JOIN SASERV SV
		ON SV.CodServ = SI.CodItem AND SI.EsServ = 1
	WHERE SF.TipoFac = 'A' 
	AND NroLineaC = 0
	AND SF.CodClie = @CodClie
	GROUP BY SI.NumeroD
)

SELECT SC.NumeroD Numero, SC.FechaE Emision, SC.Factor, SF.Monto,  DB.MontoOrigen, DB.MontoActual, DB.Diferencia
FROM SAACXC SC
JOIN SAFACT SF
	ON SF.NumeroD = SC.NumeroD
	AND SF.TipoFac = 'A'
JOIN DatosBase DB
	ON DB.NUMEROD = SC.NumeroD
WHERE SC.TipoCxc = 10
AND SC.Saldo > 0
AND SC.FromTran = 0
AND SC.CodClie = @CodClie";

                        var rawPriceRecalculation = await dbContext.Database.SqlQueryRaw<InvoicesPriceRecalculationDto>(query, codClie).ToListAsync();

                        return (rawPriceRecalculation, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Charges the client a price-recalculation amount as a fully open type 20 note numbered
        /// from PrxNotaDb, and raises the client's Saldo by the same amount. An Amount of 360 at
        /// rate 36 gives MontoMEx and SaldoMEx of 10, and a client Saldo of 1000 becomes 1360.
        /// Returns the new NroUnico.
        /// </summary>
        public async Task<(int, bool, string)> RegisterPriceRecalculation(OperationPriceRecalculationDto priceRecalculationData)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == priceRecalculationData.CodClie);


                            var debitNoteNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaDb");


                            var saacxcOperation = new SAACXCEntity()
                            {
                                CodSucu = "00000",
                                TipoCXC = "20",
                                CodClie = priceRecalculationData.CodClie,
                                FechaI = DateTime.Now,
                                FechaE = DateTime.Now,
                                FechaV = DateTime.Now,
                                FechaR = DateTime.Now,
                                FechaT = DateTime.Now,
                                CodEsta = priceRecalculationData.CodEsta,
                                Factor = priceRecalculationData.ExchangeRate,
                                CodUsua = priceRecalculationData.CodUsua,
                                CodVend = priceRecalculationData.CodVend,
                                NumeroD = debitNoteNumber,
                                Document = "N/D Recalculo de precios",
                                Monto = priceRecalculationData.Amount,
                                MontoMEx = priceRecalculationData.Amount / priceRecalculationData.ExchangeRate,
                                MontoNeto = priceRecalculationData.Amount,
                                Saldo = priceRecalculationData.Amount,
                                SaldoMEx = priceRecalculationData.Amount / priceRecalculationData.ExchangeRate,
                                SaldoOrg = priceRecalculationData.Amount,
                                SaldoAct = client.Saldo + priceRecalculationData.Amount,
                                TExento = priceRecalculationData.Amount,
                                EsUnPago = 0,
                            };


                            // The note is only added here. The single save below writes it
                            // together with the client change, and NroUnico is read after that
                            // save.
                            dbContext.SAACXC.Add(saacxcOperation);


                            client.Saldo += priceRecalculationData.Amount;


                            dbContext.SACLIE.Update(client);
                            await dbContext.SaveChangesAsync();


                            await transaction.CommitAsync();


                            return (saacxcOperation.NroUnico, true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            return (0, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registers a charge document of the caller's TipoOpe, fully open, and raises the client's
        /// Saldo by its Total. Returns the new NroUnico, or 0 and the message after a rollback.
        /// </summary>
        public async Task<(int, bool, string)> RegisterDebitNotes(RegisterInvoiceDto invoice)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == invoice.CodBene);


                            var correlationNro = invoice.NumeroD;


                            // Only type 20 takes a new number from PrxNotaDb. Any other type keeps
                            // the NumeroD the caller supplied.
                            if (invoice.TipoOpe == "20")
                            {
                                correlationNro = await _sacorrelsisRepository.GetNextCorrel("PrxNotaDb");
                            }


                            // MontoNeto excludes tax: a Total of 1160 with MtoTax 160 gives 1000.
                            // Monto, Saldo and SaldoOrg equal Total, and MontoMEx and SaldoMEx
                            // divide it by Factor, so a Factor of 0 throws and rolls back.
                            // SaldoAct is the client balance including this document.
                            var invoiceOperation = new SAACXCEntity()
                            {
                                CodSucu = "00000",
                                TipoCXC = invoice.TipoOpe,
                                CodClie = invoice.CodBene,
                                FechaI = DateTime.Now,
                                FechaE = invoice.InvoiceDate,
                                FechaV = invoice.ExpirationDate,
                                FechaR = DateTime.Now,
                                FechaT = DateTime.Now,
                                CodEsta = invoice.CodEsta,
                                Factor = invoice.Factor,
                                CodUsua = invoice.CodUsua,
                                NumeroD = correlationNro,
                                NroCtrol = invoice.NroCtrol,
                                CodVend = invoice.CodVend,
                                Document = invoice.Document,
                                Monto = invoice.Total,
                                MontoMEx = invoice.Total / invoice.Factor,
                                MontoNeto = invoice.Total - invoice.MtoTax,
                                Saldo = invoice.Total,
                                SaldoMEx = invoice.Total / invoice.Factor,
                                SaldoOrg = invoice.Total,
                                SaldoAct = client.Saldo + invoice.Total,
                                TExento = invoice.TExento,
                                BaseImpo = invoice.BaseImpo,
                                MtoTax = invoice.MtoTax,
                                EsUnPago = 0,
                                CodOper = invoice.CodOper,
                                Notas1 = invoice.Nota1,
                                Notas2 = invoice.Nota2,
                                Notas3 = invoice.Nota3,
                                Notas4 = invoice.Nota4,
                                Notas5 = invoice.Nota5,
                                Notas6 = invoice.Nota6,
                                Notas7 = invoice.Nota7,
                                Notas8 = invoice.Nota8,
                                Notas9 = invoice.Nota9,
                                Notas10 = invoice.Nota10
                            };


                            dbContext.SAACXC.Add(invoiceOperation);


                            client.Saldo += invoice.Total;


                            dbContext.SACLIE.Update(client);


                            // One save writes the new record and the client update, and the commit
                            // follows.
                            await dbContext.SaveChangesAsync();


                            await transaction.CommitAsync();


                            return (invoiceOperation.NroUnico, true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            return (0, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a credit note against selected open documents. It handles an exchange difference
        /// the same way RegisterDocumentsPay does, then creates a type 31 record for AmountToPay
        /// and one settlement line per detail, lowers each document's balances and lowers the
        /// client's Saldo by AmountToPay. No instruments, advances, withholding records or bank
        /// movements are involved. Returns (credit note NroUnico, exchange-difference NroUnico or
        /// null, flag, message).
        /// </summary>
        public async Task<(int, int?, bool, string)> RegisterCreditNotes(CxCPayDto payData)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            int? exchangeDifferenceOperationNroUnico = null;


                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == payData.CodBene);


                            // Positive difference: a fully open type 20 note whose reference
                            // amounts divide by ExchangeRate, so 50 at 36 is about 1.39. It is
                            // appended as an extra detail so the credit note below settles it.
                            if (payData.ApplyExchangeDifference && payData.ExchangeDifference > 0)
                            {
                                var debitNoteNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaDb");


                                var exchangeDifferenceOperation = new SAACXCEntity
                                {
                                    CodSucu = "00000",
                                    TipoCXC = "20",
                                    CodClie = payData.CodBene,
                                    FechaI = DateTime.Now,
                                    FechaE = payData.FechaE,
                                    FechaV = DateTime.Now,
                                    FechaR = DateTime.Now,
                                    FechaT = DateTime.Now,
                                    CodEsta = payData.CodEsta,
                                    Factor = payData.ExchangeRate,
                                    CodUsua = payData.CodUsua,
                                    CodVend = payData.CodVend,
                                    NumeroD = debitNoteNumber,
                                    Document = "N/D por dif. cambiario".ToUpper(),
                                    Monto = payData.ExchangeDifference,
                                    MontoMEx = payData.ExchangeDifference / payData.ExchangeRate,
                                    MontoNeto = payData.ExchangeDifference,
                                    Saldo = payData.ExchangeDifference,
                                    SaldoMEx = payData.ExchangeDifference / payData.ExchangeRate,
                                    SaldoOrg = payData.ExchangeDifference,
                                    SaldoAct = client.Saldo + payData.ExchangeDifference,
                                    TExento = payData.ExchangeDifference,
                                    EsUnPago = 0,
                                };


                                dbContext.SAACXC.Add(exchangeDifferenceOperation);
                                await dbContext.SaveChangesAsync();


                                exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;


                                client.Saldo += payData.ExchangeDifference;


                                payData.PaymentDetailed.Add(new CxCPayDetailedDto
                                {
                                    NroUnico = exchangeDifferenceOperation.NroUnico,
                                    NumeroD = debitNoteNumber,
                                    AmountToPay = payData.ExchangeDifference,
                                    DocumentAmount = payData.ExchangeDifference,
                                    OriginalExchangeRate = payData.ExchangeRate,
                                    ActualExchangeRate = payData.ExchangeRate
                                });
                            }
                            else if (payData.ApplyExchangeDifference && payData.ExchangeDifference < 0)
                            {
                                // Negative difference: a type 31 note at the absolute value,
                                // starting with Saldo 0. Its amount is spread over the details by
                                // their rate shares, exactly as in RegisterDocumentsPay.
                                var creditNoteNumber = await _sacorrelsisRepository.GetNextCorrel("PrxNotaCr");


                                var exchangeDifferenceOperation = new SAACXCEntity
                                {
                                    CodSucu = "00000",
                                    TipoCXC = "31",
                                    CodClie = payData.CodBene,
                                    FechaI = DateTime.Now,
                                    FechaE = payData.FechaE,
                                    FechaV = DateTime.Now,
                                    FechaR = DateTime.Now,
                                    FechaT = DateTime.Now,
                                    CodEsta = payData.CodEsta,
                                    Factor = payData.ExchangeRate,
                                    CodUsua = payData.CodUsua,
                                    CodVend = payData.CodVend,
                                    NumeroD = creditNoteNumber,
                                    Document = "N/C por dif. cambiario".ToUpper(),
                                    Monto = payData.ExchangeDifference * -1,
                                    MontoMEx = payData.ExchangeDifference * -1 / payData.ExchangeRate,
                                    MontoNeto = payData.ExchangeDifference * -1,
                                    Saldo = 0,
                                    SaldoMEx = 0,
                                    SaldoOrg = payData.ExchangeDifference * -1,
                                    SaldoAct = client.Saldo - payData.ExchangeDifference * -1,
                                    TExento = payData.ExchangeDifference * -1,
                                    EsUnPago = 0,
                                };


                                dbContext.SAACXC.Add(exchangeDifferenceOperation);
                                await dbContext.SaveChangesAsync();


                                exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;


                                List<SAPAGCXCEntity> exchangeDifferenceOperationPagCXC = new List<SAPAGCXCEntity>();


                                foreach (var payDetailed in payData.PaymentDetailed)
                                {
                                    var exchangeDifferenceDescrip = "N/C A";


                                    // Per-detail share, for example 100 times 36 minus 100 times
                                    // 35.6 = 40. It becomes a line under the difference note and
                                    // is then taken off the detail's AmountToPay.
                                    var paymentExchangeDifferenceAmount = (payDetailed.ReferentialAmountToPay * payDetailed.OriginalExchangeRate) - (payDetailed.ReferentialAmountToPay * payDetailed.ActualExchangeRate);


                                    if (payDetailed.TipoDoc == "10")
                                    {
                                        exchangeDifferenceDescrip = exchangeDifferenceDescrip + "FACTURA NRO. " + payDetailed.NumeroD;
                                    }
                                    else
                                    {
                                        exchangeDifferenceDescrip = exchangeDifferenceDescrip + "N/D NRO. " + payDetailed.NumeroD;
                                    }


                                    exchangeDifferenceOperationPagCXC.Add(new SAPAGCXCEntity
                                    {
                                        CodClie = payData.CodBene,
                                        NroPpal = exchangeDifferenceOperation.NroUnico,
                                        NroRegi = payDetailed.NroUnico,
                                        TipoCXC = payDetailed.TipoDoc,
                                        MontoDocA = payDetailed.DocumentAmount,
                                        Monto = paymentExchangeDifferenceAmount,
                                        Comision = 0,
                                        NumeroD = payDetailed.NumeroD,
                                        Descrip = exchangeDifferenceDescrip,
                                        FechaE = payData.FechaE,
                                        FechaO = DateTime.Now,
                                        EsReten = 0,
                                        BaseReten = 0,
                                        CodOper = payData.CodOper,
                                        BaseImpo = 0,
                                        TExento = 0,
                                        MtoTax = 0,
                                        RetenIVA = 0
                                    });


                                    payDetailed.AmountToPay -= paymentExchangeDifferenceAmount;
                                }


                                dbContext.SAPAGCXC.AddRange(exchangeDifferenceOperationPagCXC);
                                await dbContext.SaveChangesAsync();


                                // Each document loses its share from Saldo, and the share divided
                                // by its own Factor from SaldoMEx. Documents that are not found
                                // are skipped.
                                foreach (var pay in exchangeDifferenceOperationPagCXC)
                                {
                                    var doc = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);


                                    if (doc != null)
                                    {
                                        doc.Saldo = doc.Saldo - pay.Monto;
                                        doc.SaldoMEx = doc.SaldoMEx - (pay.Monto / doc.Factor);
                                        dbContext.SAACXC.Update(doc);
                                    }
                                }


                                await dbContext.SaveChangesAsync();


                                // Lowers the client's Saldo by the absolute difference, taking
                                // 1000 to 960 for -40.
                                client.Saldo -= payData.ExchangeDifference * -1;


                                dbContext.SACLIE.Update(client);
                                await dbContext.SaveChangesAsync();
                            }


                            // The credit note's Monto and MontoNeto are the full AmountToPay, with
                            // no withholdings subtracted. SaldoAct is the client balance after it,
                            // so 5000 minus 1000 gives 4000.
                            var creditNoteOperation = new SAACXCEntity
                            {
                                CodSucu = "00000",
                                TipoCXC = "31",
                                CodClie = payData.CodBene,
                                FechaI = DateTime.Now,
                                FechaE = payData.FechaE,
                                FechaR = DateTime.Now,
                                FechaV = DateTime.Now,
                                FechaT = DateTime.Now,
                                BaseImpo = payData.TaxBase,
                                CodEsta = payData.CodEsta,
                                CodUsua = payData.CodUsua,
                                CodVend = payData.CodVend,
                                NumeroD = payData.NumeroD,
                                NroCtrol = payData.NroCtrol,
                                Document = payData.Document,
                                Monto = payData.AmountToPay,
                                MontoMEx = payData.AmountToPay / payData.ExchangeRate,
                                CodOper = payData.CodOper,
                                Factor = payData.ExchangeRate,
                                MontoNeto = payData.AmountToPay,
                                SaldoAct = client.Saldo - payData.AmountToPay,
                                TExento = payData.ExemptAmount,
                                EsUnPago = 1,
                                EsReten = 0,
                                FromTran = 1,
                                Notas1 = payData.Note1,
                                Notas2 = payData.Note2,
                                Notas3 = payData.Note3,
                                Notas4 = payData.Note4,
                                Notas5 = payData.Note5,
                                Notas6 = payData.Note6,
                                Notas7 = payData.Note7,
                                Notas8 = payData.Note8,
                                Notas9 = payData.Note9,
                                Notas10 = payData.Note10,
                            };


                            // Saved alone so its NroUnico can serve as NroPpal on the settlement
                            // lines.
                            dbContext.SAACXC.Add(creditNoteOperation);
                            await dbContext.SaveChangesAsync();


                            int creditNoteOperationNroUnico = creditNoteOperation.NroUnico;


                            #region PagCXC


                            List<SAPAGCXCEntity> sapagcxc = new List<SAPAGCXCEntity>();


                            foreach (var payDetailed in payData.PaymentDetailed)
                            {
                                var description = string.Empty;


                                // PAGO when AmountToPay, possibly lowered by an
                                // exchange-difference share, equals the document amount; ABONO
                                // otherwise.
                                if (payDetailed.AmountToPay == payDetailed.DocumentAmount)
                                {
                                    description = "PAGO A ";
                                }
                                else
                                {
                                    description = "ABONO A ";
                                }


                                if (payDetailed.TipoDoc == "10")
                                {
                                    description = description + "FACTURA NRO. " + payDetailed.NumeroD;
                                }
                                else
                                {
                                    description = description + "N/D NRO. " + payDetailed.NumeroD;
                                }


                                // Line Monto is AmountToPay less the detail's IVA and other
                                // withholding amounts. With none set, it is the whole AmountToPay.
                                sapagcxc.Add(new SAPAGCXCEntity
                                {
                                    CodClie = payData.CodBene,
                                    NroPpal = creditNoteOperation.NroUnico,
                                    NroRegi = payDetailed.NroUnico,
                                    TipoCXC = payDetailed.TipoDoc,
                                    MontoDocA = payDetailed.DocumentAmount,
                                    Monto = payDetailed.AmountToPay - (payDetailed.IVAWithholdingAmount + payDetailed.WithholdingAmount),
                                    Comision = 0,
                                    NumeroD = payDetailed.NumeroD,
                                    Descrip = description,
                                    FechaE = payData.FechaE,
                                    FechaO = DateTime.Now,
                                    EsReten = 0,
                                    BaseReten = 0,
                                    CodOper = payData.CodOper,
                                    BaseImpo = 0,
                                    TExento = 0,
                                    MtoTax = 0,
                                    RetenIVA = 0
                                });
                            }


                            dbContext.SAPAGCXC.AddRange(sapagcxc);
                            await dbContext.SaveChangesAsync();


                            // Applies each line to its document: 1000 open with a line of 600
                            // leaves Saldo 400, and SaldoMEx drops by 600 divided by the
                            // document's Factor. Repeated documents share one tracked instance, so
                            // their reductions add up before the save.
                            foreach (var pay in sapagcxc)
                            {
                                var doc = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);


                                if (doc != null)
                                {
                                    doc.Saldo = doc.Saldo - pay.Monto;
                                    doc.SaldoMEx = doc.SaldoMEx - (pay.Monto / doc.Factor);
                                    dbContext.SAACXC.Update(doc);
                                }
                            }


                            await dbContext.SaveChangesAsync();


                            #endregion


                            // The client's Saldo drops by AmountToPay, after any difference
                            // adjustment made above. The next save writes it, followed by the
                            // commit.
                            client.Saldo -= payData.AmountToPay;


                            dbContext.SACLIE.Update(client);
                            await dbContext.SaveChangesAsync();


                            await transaction.CommitAsync();


                            return (creditNoteOperationNroUnico, exchangeDifferenceOperationNroUnico, true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            return (0, null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an editable view of one ledger record by NroUnico. It loads the record, its
        /// client and, when one exists, the SAFACT invoice of TipoFac 'A' with the same NumeroD and
        /// client, together with that invoice's items and payment instruments. Invoice values take
        /// precedence; without an invoice the ledger record's values are used, and discounts and
        /// freight are 0. An unknown NroUnico leaves documentToPay null, so the next lookup throws
        /// and the error tuple is returned.
        /// </summary>
        public async Task<(DocumentDetailedDto, bool, string)> GetInvoicesDetail(int nrounico)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    try
                    {
                        var documentToPay = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.NroUnico == nrounico);


                        var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == documentToPay.CodClie);


                        var invoice = await dbContext.SAFACT.FirstOrDefaultAsync(e => e.NumeroD == documentToPay.NumeroD && e.CodClie == documentToPay.CodClie && e.TipoFac == "A");


                        var items = new List<DocumentDetailedItemDto>();
                        var paymentInstruments = new List<DocumentDetailedPaymentInstrumentDto>();


                        // Items and instruments are fetched only when an invoice exists. Otherwise
                        // both lists stay empty rather than null.
                        if (invoice != null)
                        {
                            // The reference columns divide cost, price and total by the invoice's
                            // Factor, passed as @p0, so a price of 3600 at Factor 36 shows 100.
                            // @p1 and @p2 select the invoice by number and client.
                            var queryItems = @"
SELECT CodItem AS Codigo,
	   Descrip1 AS Descripcion,
	   Costo AS Costo,
	   Costo / @p0 AS CostoRef,
	   Precio,
	   Precio / @p0 AS PrecioRef,
	   Cantidad,
	   TotalItem AS Total,
	   TotalItem / @p0 AS TotalRef
FROM SAITEMFAC SI
JOIN SAFACT SF
	ON SF.NumeroD = SI.NumeroD
	AND SF.TipoFac = SI.TipoFac
WHERE SF.NumeroD = @p1
AND SF.CodClie = @p2
AND SF.TipoFac = 'A'
";


                            items = await dbContext.Database.SqlQueryRaw<DocumentDetailedItemDto>(queryItems, invoice.Factor, invoice.NumeroD, invoice.CodClie).ToListAsync();


                            // The invoice's payment instruments come from SAIPAVTA, matched
                            // through SAFACT on number and TipoFac. MontoRef is the stored
                            // MontoMEx and is not recomputed.
                            var queryPaymentInstruments = @"
SELECT SI.CodTarj AS Codigo,
	   SI.Descrip AS Descripcion,
	   SI.Refere AS Referencia,
	   SI.Monto AS Monto,
	   SI.MontoMEx AS MontoRef,
	   SI.Factor
FROM SAIPAVTA SI
JOIN SAFACT SF
	ON SF.NumeroD = SI.NumeroD
	AND SF.TipoFac = SI.TipoFac
WHERE SF.NumeroD = @p0
AND SF.CodClie = @p1
AND SF.TipoFac = 'A'
";


                            paymentInstruments = await dbContext.Database.SqlQueryRaw<DocumentDetailedPaymentInstrumentDto>(queryPaymentInstruments, invoice.NumeroD, invoice.CodClie).ToListAsync();
                        }


                        // Posteo maps to FechaE and Emision to FechaI, and UpdateInvoice writes
                        // them back the same way. Null invoice dates fall back to the current
                        // time. Subtotal is the invoice's Monto or the ledger's Monto, and
                        // TGravable falls back to the ledger's BaseImpo.
                        return (new DocumentDetailedDto
                        {
                            NroUnico = documentToPay.NroUnico,
                            TipoDoc = documentToPay.TipoCXC,
                            NumeroD = invoice == null ? documentToPay.NumeroD : invoice.NumeroD,
                            Detalle = documentToPay.Document,
                            ID3 = client.ID3,
                            DescripProveedor = client.Descrip,
                            RepresentateProveedor = client.Represent,
                            Nota1 = invoice == null ? documentToPay.Notas1 : invoice.Notas1,
                            Nota2 = invoice == null ? documentToPay.Notas2 : invoice.Notas2,
                            Nota3 = invoice == null ? documentToPay.Notas3 : invoice.Notas3,
                            Nota4 = invoice == null ? documentToPay.Notas4 : invoice.Notas4,
                            Nota5 = invoice == null ? documentToPay.Notas5 : invoice.Notas5,
                            Nota6 = invoice == null ? documentToPay.Notas6 : invoice.Notas6,
                            Nota7 = invoice == null ? documentToPay.Notas7 : invoice.Notas7,
                            Nota8 = invoice == null ? documentToPay.Notas8 : invoice.Notas8,
                            Nota9 = invoice == null ? documentToPay.Notas9 : invoice.Notas9,
                            Nota10 = invoice == null ? documentToPay.Notas10 : invoice.Notas10,
                            Posteo = invoice != null ? invoice.FechaE ?? DateTime.Now : documentToPay.FechaE,
                            Emision = invoice != null ? invoice.FechaI ?? DateTime.Now : documentToPay.FechaI,
                            Vence = invoice != null ? invoice.FechaV ?? DateTime.Now : documentToPay.FechaV ?? DateTime.Now,
                            CodOper = invoice == null ? documentToPay.CodOper : invoice.CodOper,
                            Factor = invoice == null ? documentToPay.Factor : invoice.Factor,
                            Subtotal = invoice == null ? documentToPay.Monto : invoice.Monto,
                            PrimerDescto = invoice == null ? 0.00M : invoice.Descto1,
                            SegundoDescto = invoice == null ? 0.00M : invoice.Descto2,
                            Fletes = invoice == null ? 0.00M : invoice.Fletes,
                            TExento = invoice == null ? documentToPay.TExento : invoice.TExento,
                            TGravable = invoice == null ? documentToPay.BaseImpo : invoice.TGravable,
                            MtoTax = invoice == null ? documentToPay.MtoTax : invoice.MtoTax,
                            Items = items,
                            PaymentInstruments = paymentInstruments
                        }, true, string.Empty);
                    }
                    catch (Exception ex)
                    {
                        return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Writes an edited DocumentDetailedDto back in one transaction: the client's
        /// representative on SACLIE, the matching SAFACT invoice when there is one, and the SAACXC
        /// record. Each is saved in turn and the commit comes last, so a failure at any step undoes
        /// the earlier saves.
        /// </summary>
        public async Task<(bool, string)> UpdateInvoice(DocumentDetailedDto document)
        {
            using (var scope = _scope.BeginLifetimeScope())
            {
                using (var dbContext = scope.Resolve<ApplicationDbContext>())
                {
                    using (var transaction = dbContext.Database.BeginTransaction())
                    {
                        try
                        {
                            var documentToPay = await dbContext.SAACXC.FirstOrDefaultAsync(e => e.NroUnico == document.NroUnico);


                            var client = await dbContext.SACLIE.FirstOrDefaultAsync(e => e.CodClie == documentToPay.CodClie);


                            // The invoice is found by the ledger record's NumeroD and client with
                            // TipoFac 'A', the same way GetInvoicesDetail finds it.
                            var invoice = await dbContext.SAFACT.FirstOrDefaultAsync(e => e.NumeroD == documentToPay.NumeroD && e.CodClie == documentToPay.CodClie && e.TipoFac == "A");


                            // Only Represent changes on the client. ID3 and DescripProveedor are
                            // written onto the invoice below, not onto SACLIE.
                            client.Represent = document.RepresentateProveedor;


                            dbContext.SACLIE.Update(client);
                            await dbContext.SaveChangesAsync();


                            if (invoice != null)
                            {
                                invoice.ID3 = document.ID3;
                                invoice.Descrip = document.DescripProveedor;
                                invoice.Notas1 = document.Nota1;
                                invoice.Notas2 = document.Nota2;
                                invoice.Notas3 = document.Nota3;
                                invoice.Notas4 = document.Nota4;
                                invoice.Notas5 = document.Nota5;
                                invoice.Notas6 = document.Nota6;
                                invoice.Notas7 = document.Nota7;
                                invoice.Notas8 = document.Nota8;
                                invoice.Notas9 = document.Nota9;
                                invoice.Notas10 = document.Nota10;
                                invoice.FechaE = document.Posteo;
                                invoice.FechaI = document.Emision;
                                invoice.FechaV = document.Vence;
                                invoice.CodOper = document.CodOper;
                                invoice.Factor = document.Factor;
                                invoice.Monto = document.Subtotal;
                                invoice.Descto1 = document.PrimerDescto;
                                invoice.Descto2 = document.SegundoDescto;
                                invoice.Fletes = document.Fletes;
                                invoice.TExento = document.TExento;
                                invoice.TGravable = document.TGravable;
                                invoice.MtoTax = document.MtoTax;
                                // Invoice totals are rebuilt from their parts: exempt 200, taxable
                                // 1000 and tax 160 give MtoTotal 1360, and at Factor 34 MontoMEx
                                // is 40. A Factor of 0 throws and rolls back.
                                invoice.MtoTotal = document.TExento + document.TGravable + document.MtoTax;
                                invoice.MontoMEx = invoice.MtoTotal / invoice.Factor;


                                dbContext.SAFACT.Update(invoice);
                                await dbContext.SaveChangesAsync();
                            }


                            documentToPay.Document = document.Detalle;
                            documentToPay.Notas1 = document.Nota1;
                            documentToPay.Notas2 = document.Nota2;
                            documentToPay.Notas3 = document.Nota3;
                            documentToPay.Notas4 = document.Nota4;
                            documentToPay.Notas5 = document.Nota5;
                            documentToPay.Notas6 = document.Nota6;
                            documentToPay.Notas7 = document.Nota7;
                            documentToPay.Notas8 = document.Nota8;
                            documentToPay.Notas9 = document.Nota9;
                            documentToPay.Notas10 = document.Nota10;
                            documentToPay.FechaE = document.Posteo;
                            documentToPay.FechaI = document.Emision;
                            documentToPay.FechaV = document.Vence;
                            documentToPay.CodOper = document.CodOper;
                            documentToPay.Factor = document.Factor;
                            // Ledger MontoNeto is subtotal plus freight minus both discounts, so
                            // 1000 + 50 - 30 - 20 = 1000. Monto is rebuilt from exempt, taxable
                            // and tax, like the invoice total. Saldo, SaldoMEx and SaldoOrg are
                            // not written, so the open balance keeps its old value.
                            documentToPay.MontoNeto = (document.Subtotal + document.Fletes) - (document.PrimerDescto + document.SegundoDescto);
                            documentToPay.TExento = document.TExento;
                            documentToPay.BaseImpo = document.TGravable;
                            documentToPay.MtoTax = document.MtoTax;
                            documentToPay.Monto = document.TExento + document.TGravable + document.MtoTax;
                            documentToPay.MontoMEx = documentToPay.Monto / documentToPay.Factor;


                            dbContext.SAACXC.Update(documentToPay);
                            await dbContext.SaveChangesAsync();


                            await transaction.CommitAsync();


                            return (true, string.Empty);
                        }
                        catch (Exception ex)
                        {
                            await transaction.RollbackAsync();
                            return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
                        }
                    }
                }
            }
        }


    }
}
