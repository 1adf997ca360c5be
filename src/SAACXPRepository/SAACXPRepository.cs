/*
 * Keeps a supplier's payable ledger in SAACXP. Query methods build account statements,
 * open-document lists, advance totals and withholding lists, and the Register, Reverse and Update
 * methods post payments, advances, notes and withholdings. Each method begins its own Autofac
 * lifetime scope and resolves a fresh ApplicationDbContext, so tracked entities never carry over
 * between calls. The writing methods run in one transaction and save after each step, so that
 * generated NroUnico keys can be linked by later rows; they commit at the end and roll back on any
 * exception. Posting creates a header, links it to the documents it settles through SAPAGCXP rows,
 * lists its means of payment in SAIPACXP, lowers each document's Saldo and SaldoMEx, and then
 * adjusts the supplier's Saldo or PagosA in SAPROV.
 */
using Autofac;
using Entities.AppDtos;
using Entities.APPDtos;
using Entities.APPDtos.CXC;
using Entities.APPDtos.CXC.DocumentDetailed;
using Entities.SAINTDtos;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.BankRepository;
using Repository.DBContextFolder;
using Repository.SACORRELSISRepository;
using Repository.SBBANCRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Repository.SAACXPRepository
{
    public class SAACXPRepository : ISAACXPRepository
    {
        /// <summary>
        /// Root scope from which every call begins a child scope, so each call gets an
        /// ApplicationDbContext that is disposed when the method returns.
        /// </summary>
        private readonly ILifetimeScope _scope;
        /// <summary>
        /// Used only to read the current value of a named correlative (PrxRetenIVA or PrxImpue)
        /// when RegisterDocumentsPay decides whether to advance it.
        /// </summary>
        private readonly ISACORRELSISRepository _sacorrelsisRepository;
        /// <summary>
        /// Resolves the bank named in a payment instrument's Clase before a bank movement is posted
        /// for that instrument.
        /// </summary>
        private readonly ISBBANCRepository _sbbancRepository;
        /// <summary>
        /// Posts the bank movement for each instrument that carries a Clase, when the caller passes
        /// an account code.
        /// </summary>
        private readonly IBankRepository _bankRepository;
        public SAACXPRepository(
            ILifetimeScope scope,
            ISACORRELSISRepository sacorrelsisRepository,
            ISBBANCRepository sbbancRepository,
            IBankRepository bankRepository)
        {
            _scope = scope;
            _sacorrelsisRepository = sacorrelsisRepository;
            _sbbancRepository = sbbancRepository;
            _bankRepository = bankRepository;
        }
        /// <summary>
        /// Builds a supplier statement for a date range. A running balance over all of the
        /// supplier's documents is computed in SQL, rows dated before dateFrom collapse into one
        /// opening-balance row, and the rows inside the range follow it.
        /// </summary>
        public async Task<(ICollection<AccountStateDto>, bool, string)> GetAccountState(string codProv, DateTime dateFrom, DateTime dateTo)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // DatosBase splits each row into debit and credit columns. Types 10, 30 and 60 are
                // credits for their Monto, with MontoMEx as the foreign credit. Every other type
                // is a debit of SaldoOrg, or of Monto when SaldoOrg is 0, and the Ds debit divides
                // that by Factor. Types 50, 25 and 35 are left out. Example: a type 41 row with
                // SaldoOrg 0, Monto 200 and Factor 40 gives Debitos 200 and DebitosDs 5. SaldoAct
                // adds credits and subtracts Monto in FechaE, NroUnico order, so an invoice of
                // 1000 followed by a payment of 400 shows 1000 and then 600.
                string query = @"
WITH DatosBase AS (
    SELECT
        SC.*,
        FactorAlt = (SELECT Factor FROM SAACXP WHERE NroUnico = SC.NroRegi),
        DebitoBase   = IIF(TipoCxP IN ('10','30','60'), 0, IIF(SaldoOrg = 0, Monto, SaldoOrg)),
        DebitoBaseDs = IIF(TipoCxP IN ('10','30','60'), 0, IIF(SaldoOrg = 0, Monto/Factor, SaldoOrg / Factor)),
        CreditoBase  = IIF(TipoCxP IN ('10','30','60'), Monto, 0),
        CreditoBaseDs= IIF(TipoCxP IN ('10','30','60'), IIF(TipoCxP IN ('81','20') AND Document LIKE 'RETEN%', Monto/(SELECT Factor FROM SAACXP SC1 WHERE SC1.NumeroD = (SELECT TOP 1 NumeroD FROM SAPAGCXP Where NroPpal = SC.NroUnico) AND TipoCXP IN ('10','30','31')), MontoMEx), 0)
    FROM SAACXP SC
    WHERE CodProv = @p0
      AND TipoCxP NOT IN ('50','25','35')
)
SELECT
    NroUnico,
    NroRegi,
    TipoCxP as TipoDoc,
    CONVERT(varchar, FechaE, 3) AS Emision,
    (CASE TipoCxP
        WHEN '10' THEN 'FAC '
        WHEN '21' THEN 'N/D '
        WHEN '30' THEN 'N/C '
        WHEN '41' THEN 'PAG '
        WHEN '60' THEN 'GIR '
        WHEN '70' THEN 'CUO '
        ELSE ''
     END) + NumeroD AS Numero,
    Document AS Documento,
    CONVERT(varchar, FechaV, 3) AS Vencimiento,
    DebitoBase   AS Debitos,
    DebitoBaseDs AS DebitosDs,
    CreditoBase  AS Creditos,
    CreditoBaseDs AS CreditosDs,
    SUM(IIF(TipoCxP IN ('10','30','60', '70'), CreditoBase, Monto * -1)) 
        OVER (ORDER BY FechaE, NroUnico) AS SaldoAct,
    SUM(IIF(TipoCxP IN ('10','30','60', '70'), CreditoBaseDs, DebitoBaseDs * -1)) 
        OVER (ORDER BY FechaE, NroUnico) AS SaldoActDs,
    IIF(TipoCxP IN ('81','20') AND Document LIKE 'RETEN%', FactorAlt, Factor) AS Factor,
    Notas1 AS Observacion
FROM DatosBase
ORDER BY FechaE, NroUnico;
";


                // @p0 receives codProv. The whole history is loaded because the window sum must
                // start at the first document; the date filtering happens afterwards in memory.
                var documents = await _dbContext.Database.SqlQueryRaw<AccountStateDto>(query, codProv).ToListAsync();

                // Emision comes back as text in CONVERT style 3 (dd/mm/yy), so it is parsed back
                // into a date for each comparison. The rows are already in FechaE, NroUnico order,
                // so the last row before dateFrom holds the balance carried into the range.
                var lastBalance = documents.LastOrDefault(e => DateTime.Parse(e.Emision) < dateFrom);

                List<AccountStateDto> documentsList = new();

                // The opening-balance line always comes first. When no document precedes dateFrom,
                // its balances and factor are 0.
                documentsList.Add(new AccountStateDto
                {
                    Emision = "",
                    Numero = "",
                    Documento = "Saldo Anterior...",
                    Vencimiento = "",
                    SaldoAct = lastBalance != null ? lastBalance.SaldoAct : 0.00m,
                    SaldoActDs = lastBalance != null ? lastBalance.SaldoActDs : 0.00m,
                    Factor = lastBalance != null ? lastBalance.Factor : 0.00m
                });

                // Rows issued from dateFrom through dateTo inclusive are appended in query order.
                // The parsed Emision has no time part, so a dateTo carrying a time of day still
                // includes that whole day.
                foreach (var item in documents.Where(e => DateTime.Parse(e.Emision) >= dateFrom && DateTime.Parse(e.Emision) <= dateTo).ToList())
                    documentsList.Add(item);

                return (documentsList, true, string.Empty);
            }
            catch (Exception ex)
            {
                // A failure returns a null list and the inner exception's message, or the
                // exception's own message when there is no inner one. The other methods that
                // return a success flag use the same pattern.
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Sums the open advances (type 50 with Saldo of 0.01 or more) for one provider, in local
        /// currency and in MontoMEx units.
        /// </summary>
        public async Task<(decimal balance, decimal balanceDs, bool success, string message)> GetAdvancesByCodProv(string codProv)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // Each balance is rounded to two decimals in the query before the sums are taken,
                // so the totals are sums of rounded values. The 0.01 floor drops advances whose
                // remaining Saldo is below one cent.
                var advances = await _dbContext.SAACXP.Where(e => e.TipoCXP == "50" 
                    && e.CodProv == codProv 
                    && e.Saldo >= 0.01m)
                    .Select(e => new
                    {
                        Balance = Math.Round(e.Saldo, 2),
                        BalanceMEx = Math.Round(e.SaldoMEx, 2)
                    }).ToListAsync();
                // When no advance matches, both sums are 0 and success is true, so a caller cannot
                // tell "no advances" from "all advances used".
                return (advances.Sum(e => e.Balance), advances.Sum(e => e.BalanceMEx), true, string.Empty);
            }
            catch (Exception ex)
            {
                return (0.00m, 0.00m, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Lists a supplier's type 50 rows that were issued inside the range or that still have a
        /// positive Saldo. The largest Saldo comes first, and ties are broken by issue date.
        /// </summary>
        public async Task<(ICollection<PendingDocumentsDto>, bool, string)> GetAdvancesPendingToTake(string codProv, DateTime dateFrom, DateTime dateTo)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // Numero gets the ADE prefix when the four Cancel columns add up to more than 0,
                // and N/C otherwise. Dias counts days from today to FechaV, so it turns negative
                // once the due date has passed. BETWEEN includes both ends, and the OR keeps older
                // rows that still carry a balance.
                string query = @"
SELECT  NroUnico,
        IIF((CancelA + CancelE + CancelT + CancelC) > 0, 'ADE ', 'N/C ') + NumeroD AS Numero,
		Document AS Documento,
		FechaV AS Vence,
		DATEDIFF(DAY, GETDATE(), FechaV) AS Dias,
		SaldoOrg,
        SaldoOrg / Factor AS SaldoOrgMEx,
		Saldo,
		SaldoMEx
FROM SAACXP	
WHERE TipoCxP IN ('50')
AND CodProv = @p0
AND (FechaE BETWEEN @p1 AND @p2 OR Saldo > 0)
ORDER BY Saldo DESC, FechaE";
                // @p0, @p1 and @p2 receive codProv, dateFrom and dateTo in that order.
                var advances = await _dbContext.Database.SqlQueryRaw<PendingDocumentsDto>(query, codProv, dateFrom, dateTo)
                    .ToListAsync();

                return (advances, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Lists every open document (Saldo above 0) of types 10, 30, 60 and 70 for one supplier,
        /// with no date filter and no ORDER BY.
        /// </summary>
        public async Task<(ICollection<PendingDocumentsDto>, bool, string)> GetDocumentsPendingToPay(string codProv)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // The WHERE admits only the four types the CASE names, so every row gets a prefix.
                // SaldoOrgMEx divides the original balance by the document's stored Factor.
                string query = @"
SELECT NroUnico,
        (CASE TipoCxP WHEN '10' THEN 'FAC '
                     WHEN '30' THEN 'N/C '
					 WHEN '60' THEN 'GIR '
                     WHEN '70' THEN 'CUO ' END) + NumeroD AS Numero,
		Document AS Documento,
		FechaV AS Vence,
		DATEDIFF(DAY, GETDATE(), FechaV) AS Dias,
		SaldoOrg,
        SaldoOrg / Factor AS SaldoOrgMEx,
		Saldo,
		SaldoMEx
FROM SAACXP
WHERE Saldo > 0
AND TipoCxP IN ('10', '30', '60','70')
AND CodProv = @p0";
                var documents = await _dbContext.Database.SqlQueryRaw<PendingDocumentsDto>(query, codProv).ToListAsync();

                return (documents, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Returns a supplier's open documents together with the tax figures a caller needs to work
        /// out withholdings before calling RegisterDocumentsPay.
        /// </summary>
        public async Task<(ICollection<InvoicesToPayDto>, bool, string)> GetInvoicesToPayByCodProv(string codProv)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // The subquery totals TotalItem over the non-exempt service lines of TipoCom 'H'
                // purchases, grouped by document number and supplier. Two service lines of 100 and
                // 50 on one purchase give 150. The LEFT JOIN keeps documents that have no such
                // lines, and ISNULL turns their missing total into 0.
                string query = @"
SELECT SC.NroUnico,
       (CASE TipoCxP WHEN '10' THEN 'FAC '
                     WHEN '30' THEN 'N/C '
					 WHEN '60' THEN 'GIR '
                     WHEN '70' THEN 'CUO ' END) + SC.NumeroD AS NumeroD,
	   SC.FechaE As Emision,
	   SC.FechaV As Vence,
	   SC.TipoCxP AS TipoDoc,
	   SC.Saldo,
	   SC.TExento,
	   SC.BaseImpo,
	   ISNULL(SIC.BaseImpoServicios, 0.00) AS BaseImpoServicios,
	   SC.MtoTax,
	   SC.RetenIVA,
	   SC.Factor
FROM SAACXP SC
LEFT JOIN (SELECT SUM(TotalItem) BaseImpoServicios, NumeroD, CodProv 
	  FROM SAITEMCOM
	  WHERE TipoCom = 'H'
	  AND EsServ = 1
	  AND EsExento = 0
	  GROUP BY NumeroD, CodProv) SIC
	  ON SIC.CodProv = SC.CodProv
	  AND SIC.NumeroD = SC.NumeroD
WHERE TipoCxP IN ('10', '30', '60', '70')
AND Saldo > 0
AND SC.CodProv = @p0
";
                // @p0 receives codProv. Rows come back in whatever order the server chooses.
                var invoices = await _dbContext.Database.SqlQueryRaw<InvoicesToPayDto>(query, codProv).ToListAsync();

                return (invoices, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Records a supplier advance as one type 50 header carrying its full balance, plus one
        /// SAIPACXP row per payment instrument and an optional bank movement per instrument. The
        /// supplier's PagosA then rises by the total. Returns the new header's NroUnico, or 0 on
        /// failure.
        /// </summary>
        public async Task<(int, bool, string)> RegisterAdvancePay(CxCAdvancePayDto advancePayData, string codCta)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            // The transaction spans every SaveChangesAsync below, so the header, the instrument
            // rows and the PagosA change are committed or rolled back together.
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                // The supplier row is read first because its Saldo is copied into the header, its
                // Descrip goes into bank movements, and its PagosA is raised at the end.
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == advancePayData.CodBene);

                // Monto, Saldo and SaldoOrg all start at TotalAmount, and the MEx fields divide it
                // by ExchangeRate, so 4000 at rate 40 gives 100. The Cancel columns split the
                // instrument amounts by TipoIns: 0 to CancelE; 1, 2 or 3 to CancelT; 5 to CancelC;
                // 6 to CancelA. SaldoAct is the supplier Saldo as read, because an advance moves
                // PagosA rather than Saldo.
                var advanceOperation = new SAACXPEntity
                {
                    NumeroD = advancePayData.NumeroD,
                    MontoNeto = advancePayData.TotalAmount,
                    TExento = advancePayData.TotalAmount,
                    CodProv = advancePayData.CodBene,
                    FechaI = DateTime.Now,
                    FechaE = advancePayData.OperationDate,
                    FechaR = DateTime.Now,
                    FechaT = DateTime.Now,
                    FechaV = DateTime.Now,
                    CodEsta = advancePayData.CodEsta,
                    CodUsua = advancePayData.CodUsua,
                    CodOper = advancePayData.CodOper,
                    Document = advancePayData.DocumentDetail,
                    TipoCXP = "50",
                    CancelE = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 0).Sum(e => e.Amount),
                    CancelT = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 1 || e.TipoIns == 2 || e.TipoIns == 3).Sum(e => e.Amount),
                    CancelC = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 5).Sum(e => e.Amount),
                    CancelA = advancePayData.PaymentInstruments.Where(e => e.TipoIns == 6).Sum(e => e.Amount),
                    Monto = advancePayData.TotalAmount,
                    MontoMEx = advancePayData.TotalAmount / advancePayData.ExchangeRate,
                    Saldo = advancePayData.TotalAmount,
                    SaldoMEx = advancePayData.TotalAmount / advancePayData.ExchangeRate,
                    SaldoAct = provider.Saldo,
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
                    Notas10 = advancePayData.Note10
                };
                // Saving here makes the database assign NroUnico, which every instrument row needs
                // as its NroPpal.
                _dbContext.SAACXP.Add(advanceOperation);
                await _dbContext.SaveChangesAsync();

                List<SAIPACXPEntity> advancePayOperationPayments = new();

                foreach (var paymentInstrument in advancePayData.PaymentInstruments)
                {
                    // When OriginalExchangeRate is above 1, the row stores the current
                    // ExchangeRate as Factor and ReferentialAmount as MontoMEx. Otherwise it
                    // stores OriginalExchangeRate and a MontoMEx of 0.
                    advancePayOperationPayments.Add(new SAIPACXPEntity
                    {
                        NroPpal = advanceOperation.NroUnico,
                        CodTarj = paymentInstrument.CodTarj,
                        Descrip = paymentInstrument.Descrip,
                        TipoPag = paymentInstrument.TipoIns,
                        Refere = paymentInstrument.Refere,
                        TipoTra = 0,
                        FechaE = paymentInstrument.FechaE,
                        Monto = paymentInstrument.Amount,
                        RetencT = 0m,
                        Factor = (paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate),
                        MontoMEx = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ReferentialAmount : 0.00m,
                        CodOper = advancePayData.CodOper,
                    });
                    // A bank movement is posted only when an account code is passed and the
                    // instrument names a bank in Clase. Other instruments are recorded with no
                    // movement.
                    if (codCta != null && !string.IsNullOrEmpty(paymentInstrument.Clase))
                    {
                        // A failed lookup and a lookup that finds no bank both throw, and the
                        // throw rolls back the whole advance.
                        var (bankEntity, success, message) = await _sbbancRepository.GetByCodBanc(paymentInstrument.Clase);
                        if (success)
                        {
                            if (bankEntity == null)
                                throw new Exception($"No se encontró el banco con código {paymentInstrument.Clase}. {message}");

                            // The moved amount is Amount over OriginalExchangeRate, so 4000 at 40
                            // gives 100. An empty Refere is replaced by FechaE as ddMMyy, which
                            // PadLeft turns from six digits into seven with a leading 0. For
                            // instruments whose rate is above 1, the first note carries the rate
                            // and the referential amount in place of Note1.
                            var (_, transferSuccess, transferMessage) = await _bankRepository.TransferFromBankToAccount(
                                codCta,
                                bankEntity.CodBanc,
                                advancePayData.CodBene,
                                advancePayData.CodUsua,
                                provider.Descrip,
                                paymentInstrument.Amount / paymentInstrument.OriginalExchangeRate,
                                string.IsNullOrEmpty(paymentInstrument.Refere) ? paymentInstrument.FechaE.ToString("ddMMyy").PadLeft(7, '0') : paymentInstrument.Refere,
                                paymentInstrument.FechaE,
                                paymentInstrument.OriginalExchangeRate > 1 ? $"Factor: {paymentInstrument.OriginalExchangeRate}, Monto Ref. {paymentInstrument.ReferentialAmount}" : advancePayData.Note1,
                                advancePayData.Note2,
                                advancePayData.Note3);
                            // A rejected bank movement throws, so the advance is not committed
                            // without its movement.
                            if(!transferSuccess)
                                throw new Exception($"Error al registrar la operación bancaria: {transferMessage}");
                        }
                        else
                        {
                            throw new Exception($"No se encontró el banco con código {paymentInstrument.Clase}. {message}");
                        }
                    }
                }

                // The instrument rows are added in one batch after every bank movement for them
                // has succeeded.
                _dbContext.SAIPACXP.AddRange(advancePayOperationPayments);
                await _dbContext.SaveChangesAsync();

                // PagosA grows by the full advance. RegisterDocumentsPay adds to it for
                // overpayments and lowers it as TipoIns 6 instruments consume advances.
                provider.PagosA += advancePayData.TotalAmount;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                // The commit comes only after the last save. The NroUnico returned was fixed by
                // the first save.
                await transaction.CommitAsync();
                return (advanceOperation.NroUnico, true, string.Empty);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return (0, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Posts a payment against one or more open documents. In order, it may book an
        /// exchange-difference note, then writes the type 41 payment header, an optional
        /// overpayment advance, and the IVA and ISLR withholding headers with their correlatives.
        /// Next come the SAPAGCXP application rows and the SAIPACXP instrument rows, where TipoIns
        /// 6 consumes the supplier's advances. It then lowers each document's balances and the
        /// supplier's Saldo. Returns the payment's NroUnico and the NroUnico of the difference note
        /// and of the excess advance, if those were created.
        /// </summary>
        public async Task<(int, int?, int?, bool, string)> RegisterDocumentsPay(CxCPayDto payData, string codCta)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                // These two stay null unless their optional step runs. They are returned so the
                // caller can find the extra documents.
                int? exchangeDifferenceOperationNroUnico = null;
                int? advancesOperationNroUnico = null;
                // Read once and changed across the steps. Several headers copy its Saldo into
                // SaldoAct at the moment they are built, so each one reflects the steps before it.
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == payData.CodBene);
                // A positive difference raises what is owed. A type 30 note for the difference is
                // booked and appended to PaymentDetailed, so the application loop later pays it
                // down like any other document.
                if(payData.ApplyExchangeDifference && payData.ExchangeDifference > 0)
                {
                    // The number is N/C followed by today's date as yyyyMMdd, so two such notes
                    // booked on the same day share a NumeroD and differ only by NroUnico.
                    string numeroNC = "N/C " + DateTime.Now.ToString("yyyyMMdd");
                    // MontoMEx is left at 0, while SaldoMEx holds the difference over
                    // ExchangeRate. SaldoAct is the supplier balance after the note has been
                    // added.
                    var exchangeDifferenceOperation = new SAACXPEntity
                    {
                        CodSucu = "00000",
                        TipoCXP = "30",//N/C
                        CodProv = payData.CodBene,
                        FechaI = DateTime.Now,
                        FechaE = payData.FechaE,
                        FechaV = DateTime.Now,
                        FechaR = DateTime.Now,
                        FechaT = DateTime.Now,
                        CodEsta = payData.CodEsta,
                        Factor = payData.ExchangeRate,
                        CodUsua = payData.CodUsua,
                        NumeroD = numeroNC,
                        Document = $"N/C por dif. cambiario en pago {payData.NumeroD}",
                        Monto = payData.ExchangeDifference,
                        MontoMEx = 0.00m,
                        MontoNeto = payData.ExchangeDifference,
                        Saldo = payData.ExchangeDifference,
                        SaldoMEx = (payData.ExchangeDifference) / payData.ExchangeRate,
                        SaldoOrg = payData.ExchangeDifference,
                        SaldoAct = provider.Saldo + payData.ExchangeDifference,
                        TExento = payData.ExchangeDifference,
                        EsUnPago = 0,
                    };
                    _dbContext.SAACXP.Add(exchangeDifferenceOperation);
                    await _dbContext.SaveChangesAsync();

                    // The supplier balance rises by the difference at once; the final step later
                    // lowers it by the gross AmountToPay.
                    exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;
                    provider.Saldo += payData.ExchangeDifference;
                    // The appended line has no TipoDoc and no withholdings. It therefore gets one
                    // plain application row labelled N/C, and its Saldo falls by AmountToPay,
                    // which equals its whole balance, to 0.
                    payData.PaymentDetailed.Add(new CxCPayDetailedDto
                    {
                        NroUnico = exchangeDifferenceOperation.NroUnico,
                        NumeroD = numeroNC,
                        AmountToPay = payData.ExchangeDifference,
                        DocumentAmount = payData.ExchangeDifference,
                        OriginalExchangeRate = payData.ExchangeRate,
                        ActualExchangeRate = payData.ExchangeRate,
                    });

                }
                else if(payData.ApplyExchangeDifference && payData.ExchangeDifference < 0)
                {
                    // Numbered like the N/C above, with today's date, so same-day notes share the
                    // NumeroD.
                    string numeroND = "N/D " + DateTime.Now.ToString("yyyyMMdd");
                    var exchangeDifferenceOperation = new SAACXPEntity
                    {
                        CodSucu = "00000",
                        TipoCXP = "21", //N/D
                        CodProv = payData.CodBene,
                        FechaI = DateTime.Now,
                        FechaE = payData.FechaE,
                        FechaV = DateTime.Now,
                        FechaR = DateTime.Now,
                        FechaT = DateTime.Now,
                        CodEsta = payData.CodEsta,
                        Factor = payData.ExchangeRate,
                        CodUsua = payData.CodUsua,
                        NumeroD = numeroND,
                        Document = $"N/D por dif. cambiario en pago {payData.NumeroD}",
                        Monto = (payData.ExchangeDifference * -1),
                        MontoMEx = 0.00m,
                        MontoNeto = (payData.ExchangeDifference * -1),
                        Saldo = 0.00m,
                        SaldoMEx = 0.00m,
                        SaldoOrg = (payData.ExchangeDifference * -1),
                        SaldoAct = provider.Saldo - (payData.ExchangeDifference * -1),
                        TExento = (payData.ExchangeDifference * -1),
                        EsUnPago = 0,
                    };
                    _dbContext.SAACXP.Add(exchangeDifferenceOperation);
                    await _dbContext.SaveChangesAsync();

                    exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;

                    List<SAPAGCXPEntity> exchangeDifferenceOperationPagCXP = new();

                    foreach(var item in payData.PaymentDetailed)
                    {
                        string descrip = "N/C A";
                        // For each line, the difference is the referential amount at the original
                        // rate minus the same amount at the actual rate. 100 units at 40
                        // originally and 38 now give 4000 - 3800 = 200, and this note applies that
                        // 200 to the document.
                        var montoN_C = item.ReferentialAmountToPay * item.OriginalExchangeRate - item.ReferentialAmountToPay * item.ActualExchangeRate;

                        if (item.TipoDoc == "10")
                            descrip += "FACTURA NRO. " + item.NumeroD;
                        else
                            descrip += "N/D NRO. " + item.NumeroD;

                        // NroPpal ties the row to the difference note and NroRegi to the settled
                        // document, so the later balance loop knows which row to reduce.
                        exchangeDifferenceOperationPagCXP.Add(new SAPAGCXPEntity
                        {
                            CodProv = payData.CodBene,
                            NroPpal = exchangeDifferenceOperation.NroUnico, // NroUnico de N/D dif. cambiario
                            NroRegi = item.NroUnico, // NroUnico de la factura de compra u N/C cliente pagada
                            TipoCxP = item.TipoDoc,
                            MontoDocA = item.DocumentAmount,
                            Monto = montoN_C, // Monto a Pagar
                            NumeroD = item.NumeroD,
                            Descrip = descrip,
                            FechaE = payData.FechaE, // Fecha de posteo
                            FechaO = DateTime.Now, // Fecha actual
                            EsReten = 0,
                            BaseReten = 0.00m,
                            CodOper = payData.CodOper, // Código de la operación
                            BaseImpo = 0.00m,
                            TExento = 0.00m,
                            MtoTax = 0.00m,
                            RetenIVA = 0.00m
                        });

                        // AmountToPay shrinks so that the later payment rows cover only the rest.
                        // With the numbers above, an AmountToPay of 4000 becomes 3800.
                        item.AmountToPay -= montoN_C;
                    }

                    _dbContext.SAPAGCXP.AddRange(exchangeDifferenceOperationPagCXP);
                    await _dbContext.SaveChangesAsync();

                    // Each settled document loses the row's amount in local currency, and the same
                    // amount over the document's own Factor in foreign units. When SaldoMEx
                    // reaches exactly 0, any remaining local Saldo is cleared.
                    foreach (var pay in exchangeDifferenceOperationPagCXP)
                    {
                        var document = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);
                        if (document != null)
                        {
                            document.Saldo -= pay.Monto;
                            document.SaldoMEx -= (pay.Monto / document.Factor);
                            if (document.SaldoMEx == 0.00m && document.Saldo > 0.00m)
                                document.Saldo = 0.00m;
                            _dbContext.SAACXP.Update(document);
                        }
                    }
                    await _dbContext.SaveChangesAsync();

                    // Subtracting the negated difference lowers the supplier balance by its
                    // absolute value, so a difference of -200 takes 200 off.
                    provider.Saldo -= (payData.ExchangeDifference * -1);
                    _dbContext.SAPROV.Update(provider);
                    await _dbContext.SaveChangesAsync();
                }

                // Monto, MontoNeto and MontoMEx are AmountToPay net of both withholdings. 1000 to
                // pay with 120 of IVA and 30 of ISLR withheld gives Monto 850 and, at rate 40,
                // MontoMEx 21.25. SaldoAct deducts the gross AmountToPay. The Cancel columns split
                // the instruments by TipoIns in the same way as in RegisterAdvancePay.
                var paymentOperation = new SAACXPEntity
                {
                    CodSucu = "00000",
                    TipoCXP = "41", //PAG
                    CodProv = payData.CodBene,
                    FechaI = DateTime.Now,
                    FechaE = payData.FechaE,
                    FechaR = DateTime.Now,
                    FechaV = DateTime.Now,
                    FechaT = DateTime.Now,
                    BaseImpo = payData.TaxBase,
                    CodEsta = payData.CodEsta,
                    CodUsua = payData.CodUsua,
                    NumeroD = payData.NumeroD,
                    Document = payData.Document,
                    Monto = payData.AmountToPay - (payData.IVAWithholdingAmount + payData.WithholdingAmount),
                    MontoMEx = (payData.AmountToPay - (payData.IVAWithholdingAmount + payData.WithholdingAmount)) / payData.ExchangeRate,
                    CodOper = payData.CodOper,
                    Factor = payData.ExchangeRate,
                    MontoNeto = payData.AmountToPay - (payData.IVAWithholdingAmount + payData.WithholdingAmount),
                    RetenIVA = payData.PaymentDetailed.Sum(e => e.IVAWithholdingAmount),
                    SaldoAct = provider.Saldo - payData.AmountToPay,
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
                    Notas10 = payData.Note10
                };

                // This header is saved before anything links to it. The withholdings' NroRegi and
                // the NroPpal of every application and instrument row take its NroUnico.
                _dbContext.SAACXP.Add(paymentOperation);
                await _dbContext.SaveChangesAsync();
                int paymentOperationNroUnico = paymentOperation.NroUnico;

                // An overpayment advance is booked only when the caller asks for one and the
                // instruments add up to more than TotalAmountToPay.
                if(payData.GenerateAdvancesForExcessPayments && payData.PaymentInstruments.Sum(e => e.Amount) > payData.TotalAmountToPay)
                {
                    // N/C plus the payment's FechaE as yyyyMMdd, so every excess advance issued on
                    // one day shares this NumeroD.
                    string advanceNumeroD = "N/C " + payData.FechaE.ToString("yyyyMMdd");
                    // The excess is the instruments' sum minus AmountToPay, rounded to two places.
                    // Instruments of 1050 against 1000 to pay give 50, and at rate 40 that is 1.25
                    // in foreign units.
                    decimal amountMonto = Math.Round(payData.PaymentInstruments.Sum(e => e.Amount) - payData.AmountToPay, 2);
                    decimal amountMontoMEx = amountMonto / payData.ExchangeRate;

                    // Factor is amountMonto over amountMontoMEx, which returns ExchangeRate apart
                    // from decimal rounding. Saldo starts equal to Monto, so later TipoIns 6
                    // payments can consume this advance.
                    var advanceOperation = new SAACXPEntity
                    {
                        CodSucu = "00000",
                        CodProv = payData.CodBene,
                        FechaI = DateTime.Now,
                        FechaE = payData.FechaE,
                        NumeroD = advanceNumeroD,
                        TipoCXP = "50", //ADE
                        FechaV = DateTime.Now,
                        FechaR = DateTime.Now,
                        FechaT = DateTime.Now,
                        CodEsta = payData.CodEsta,
                        Factor = amountMonto / amountMontoMEx,
                        CodUsua = payData.CodUsua,
                        Document = $"N/C excedente op. {paymentOperation.NumeroD}",
                        Monto = amountMonto,
                        MontoMEx = amountMontoMEx,
                        MontoNeto = amountMonto,
                        Saldo = amountMonto,
                        SaldoMEx = amountMontoMEx,
                        SaldoOrg = amountMonto,
                        SaldoAct = provider.Saldo,
                        TExento = amountMonto,
                        FromTran = 1,
                        EsUnPago = 0,
                    };

                    // The excess joins PagosA, the same running total that RegisterAdvancePay
                    // raises and that advance consumption lowers.
                    provider.PagosA += amountMonto;

                    _dbContext.SAACXP.Add(advanceOperation);
                    await _dbContext.SaveChangesAsync();
                    advancesOperationNroUnico = advanceOperation.NroUnico;
                }
                  
                
                // The IVA header is built outside the branch so that later application rows can
                // refer to its NroUnico. Only the lines with a positive IVA amount are gathered
                // for the per-document updates.
                SAACXPEntity saacxpWithholdingIVA = new();
                List<CxCPayDetailedDto> withholdingsIVA = payData.PaymentDetailed.Where(e => e.IVAWithholdingAmount > 0.00m).ToList();
                if (payData.IVAWithholdingAmount > 0.00m)
                {
                    // NroRegi points to the payment header. GetAccountState uses that link to show
                    // the payment's Factor on rows of this kind, because Factor here is 1. FechaR
                    // holds the withholding date, and ID3 and Descrip are copied from the
                    // supplier.
                    saacxpWithholdingIVA.NroRegi = paymentOperation.NroUnico;
                    saacxpWithholdingIVA.CodSucu = "00000";
                    saacxpWithholdingIVA.TipoCXP = "81";//RET
                    saacxpWithholdingIVA.CodProv = payData.CodBene;
                    saacxpWithholdingIVA.FechaI = DateTime.Now;
                    saacxpWithholdingIVA.FechaE = payData.FechaE;
                    saacxpWithholdingIVA.FechaR = payData.IVAWithholdingDate;
                    saacxpWithholdingIVA.FechaV = DateTime.Now;
                    saacxpWithholdingIVA.FechaT = DateTime.Now;
                    saacxpWithholdingIVA.CodEsta = payData.CodEsta;
                    saacxpWithholdingIVA.CodUsua = payData.CodUsua;
                    saacxpWithholdingIVA.NumeroD = payData.IVAWithholdingNumber;
                    saacxpWithholdingIVA.Document = $"RETEN. IVA: {payData.IVAWithholdingNumber}";
                    saacxpWithholdingIVA.BaseImpo = payData.TaxBase;
                    saacxpWithholdingIVA.TExento = payData.ExemptAmount;
                    saacxpWithholdingIVA.Monto = payData.IVAWithholdingAmount;
                    saacxpWithholdingIVA.MontoNeto = payData.IVAWithholdingAmount;
                    saacxpWithholdingIVA.RetenIVA = payData.IVAWithholdingAmount;
                    saacxpWithholdingIVA.CodOper = payData.CodOper;
                    saacxpWithholdingIVA.Factor = 1;
                    saacxpWithholdingIVA.SaldoAct = provider.Saldo - payData.IVAWithholdingAmount;
                    saacxpWithholdingIVA.EsUnPago = 0;
                    saacxpWithholdingIVA.EsReten = 1;
                    saacxpWithholdingIVA.FromTran = 1;
                    saacxpWithholdingIVA.Notas1 = payData.Note1;
                    saacxpWithholdingIVA.Notas2 = payData.Note2;
                    saacxpWithholdingIVA.Notas3 = payData.Note3;
                    saacxpWithholdingIVA.Notas4 = payData.Note4;
                    saacxpWithholdingIVA.Notas5 = payData.Note5;
                    saacxpWithholdingIVA.Notas6 = payData.Note6;
                    saacxpWithholdingIVA.Notas7 = payData.Note7;
                    saacxpWithholdingIVA.Notas8 = payData.Note8;
                    saacxpWithholdingIVA.Notas9 = payData.Note9;
                    saacxpWithholdingIVA.Notas10 = payData.Note10;
                    saacxpWithholdingIVA.ID3 = provider.ID3;
                    saacxpWithholdingIVA.Descrip = provider.Descrip;
                    saacxpWithholdingIVA.EsLibroI = 1;
                    _dbContext.SAACXP.Add(saacxpWithholdingIVA);
                    await _dbContext.SaveChangesAsync();

                    // Each withheld document gets its RetenIVA raised. The matching TipoCom H
                    // purchase, if there is one, gets the same amount added and the withholding
                    // number appended to its NumeroR.
                    foreach (var withholding in withholdingsIVA)
                    {
                        var document = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == withholding.NroUnico);
                        document.RetenIVA += withholding.IVAWithholdingAmount;
                        _dbContext.SAACXP.Update(document);
                        var purchase = await _dbContext.SACOMP.FirstOrDefaultAsync(e => e.NumeroD == document.NumeroD && e.CodProv == document.CodProv && e.TipoCom == "H");
                        if (purchase != null)
                        {
                            purchase.RetenIVA += withholding.IVAWithholdingAmount;
                            purchase.NumeroR += payData.IVAWithholdingNumber;
                        }
                    }

                    // The correlative is advanced only when the number used matches its current
                    // value. Substring(6) drops the first six characters of the withholding number
                    // before the comparison, so a number typed by hand that differs leaves the
                    // counter alone.
                    if (payData.IVAWithholdingNumber.Substring(6) == (await _sacorrelsisRepository.GetCurrentCorrel(_dbContext, "PrxRetenIVA")))
                    {
                        var datoCtrol = await _dbContext.SACORRELSIS.FirstOrDefaultAsync(e => e.FieldName == "PrxRetenIVA");

                        string number;
                        do
                        {
                            // The loop increments ValueInt, pads it with zeros to LenCorrel, and
                            // repeats while the IVA purchase-book view already holds a withholding
                            // whose part after the first six characters equals the candidate.
                            // ValueInt 41 with LenCorrel 8 tries 00000042, then 00000043 if that
                            // is taken, and so on.
                            datoCtrol.ValueInt += 1;
                            number = datoCtrol.ValueInt.ToString().PadLeft(datoCtrol.LenCorrel, '0');
                        } while (_dbContext.VW_ADM_LIBROIVACOMPRAS.FirstOrDefault(e => e.NRORETENCION.Substring(6, e.NRORETENCION.Length - 6) == number) != null);

                        // ExecuteSqlRawAsync binds {0} as a parameter. The UPDATE runs on the same
                        // connection and transaction, so it rolls back with everything else.
                        await _dbContext.Database.ExecuteSqlRawAsync(@"
                                                UPDATE SACORRELSIS
                                                SET ValueInt = {0}
                                                WHERE FieldName = 'PrxRetenIVA'", datoCtrol.ValueInt);
                        await _dbContext.SaveChangesAsync();
                    }
                }
                await _dbContext.SaveChangesAsync();


                // Built outside the branch for the same reason as the IVA header: the ISLR
                // application rows read its NroUnico.
                SAACXPEntity saacxpWithholding = new();

                if (payData.WithholdingAmount > 0.00M)
                {
                    // Same shape as the IVA header, with TipoCXP 20 and the ISLR number and date.
                    // Its NroRegi also points to the payment header.
                    saacxpWithholding.NroRegi = paymentOperation.NroUnico;
                    saacxpWithholding.CodSucu = "00000";
                    saacxpWithholding.TipoCXP = "20";//RET 
                    saacxpWithholding.CodProv = payData.CodBene;
                    saacxpWithholding.FechaI = DateTime.Now;
                    saacxpWithholding.FechaE = payData.FechaE;
                    saacxpWithholding.FechaR = payData.ISLRWithholdingDate;
                    saacxpWithholding.FechaV = DateTime.Now;
                    saacxpWithholding.FechaT = DateTime.Now;
                    saacxpWithholding.CodEsta = payData.CodEsta;
                    saacxpWithholding.CodUsua = payData.CodUsua;
                    saacxpWithholding.NumeroD = payData.ISLRWithholdingNumber;
                    saacxpWithholding.Document = $"RETEN. ISLR {payData.ISLRWithholdingNumber}";
                    saacxpWithholding.BaseImpo = payData.TaxBase;
                    saacxpWithholding.TExento = payData.ExemptAmount;
                    saacxpWithholding.Monto = payData.WithholdingAmount;
                    saacxpWithholding.MontoNeto = payData.WithholdingAmount;
                    saacxpWithholding.RetenIVA = payData.WithholdingAmount;
                    saacxpWithholding.CodOper = payData.CodOper;
                    saacxpWithholding.Factor = 1;
                    saacxpWithholding.SaldoAct = provider.Saldo - payData.WithholdingAmount;
                    saacxpWithholding.EsUnPago = 0;
                    saacxpWithholding.EsReten = 1;
                    saacxpWithholding.FromTran = 1;
                    saacxpWithholding.Notas1 = payData.Note1;
                    saacxpWithholding.Notas2 = payData.Note2;
                    saacxpWithholding.Notas3 = payData.Note3;
                    saacxpWithholding.Notas4 = payData.Note4;
                    saacxpWithholding.Notas5 = payData.Note5;
                    saacxpWithholding.Notas6 = payData.Note6;
                    saacxpWithholding.Notas7 = payData.Note7;
                    saacxpWithholding.Notas8 = payData.Note8;
                    saacxpWithholding.Notas9 = payData.Note9;
                    saacxpWithholding.Notas10 = payData.Note10;
                    saacxpWithholding.ID3 = provider.ID3;
                    saacxpWithholding.Descrip = provider.Descrip;
                    saacxpWithholding.EsLibroI = 1;
                    _dbContext.SAACXP.Add(saacxpWithholding);
                    await _dbContext.SaveChangesAsync();
                    // Here the whole number is compared with the current PrxImpue value, with no
                    // prefix dropped.
                    if(payData.ISLRWithholdingNumber == (await _sacorrelsisRepository.GetCurrentCorrel (_dbContext, "PrxImpue")))
                    {
                        var datoCtrol = await _dbContext.SACORRELSIS.FirstOrDefaultAsync(e => e.FieldName == "PrxImpue");

                        string number;
                        string query;
                        do
                        {
                            datoCtrol.ValueInt += 1;
                            number = datoCtrol.ValueInt.ToString().PadLeft(datoCtrol.LenCorrel, '0');
                            // Each candidate is checked against existing ISLR headers (EsReten 1,
                            // type 20) that have that NumeroD, and the loop stops at the first
                            // free number. @p0 receives the padded candidate.
                            query = @"
SELECT NumeroD as Value FROM SAACXP
WHERE NumeroD = @p0
AND EsReten = 1
AND TipoCxP = '20'
";
                        } while (!string.IsNullOrEmpty(_dbContext.Database.SqlQueryRaw<string>(query, number).FirstOrDefault()));

                        await _dbContext.Database.ExecuteSqlRawAsync(@"
                                                UPDATE SACORRELSIS
                                                SET ValueInt = {0}
                                                WHERE FieldName = 'PrxImpue'", datoCtrol.ValueInt);
                        await _dbContext.SaveChangesAsync();
                    }
                }
                await _dbContext.SaveChangesAsync();

                // Application rows for every detail line are collected here and saved in one
                // batch. The balance loop near the end then applies them.
                List<SAPAGCXPEntity> sapagcxp = new();

                foreach (var item in payData.PaymentDetailed)
                {
                    string descrip = string.Empty;
                    // PAGO is used when the line settles the whole DocumentAmount, and ABONO for a
                    // partial amount. Lines of any type other than 10 are labelled N/C.
                    if (item.AmountToPay == item.DocumentAmount)
                        descrip = "PAGO A ";
                    else
                        descrip = "ABONO A ";

                    if (item.TipoDoc == "10")
                        descrip += "FACTURA NRO. " + item.NumeroD;
                    else
                        descrip += "N/C NRO. " + item.NumeroD;

                    // The net row excludes both withholdings, which are applied by their own rows
                    // on the withholding headers. AmountToPay 1000 with 120 of IVA and 30 of ISLR
                    // gives a net row of 850.
                    sapagcxp.Add(new SAPAGCXPEntity
                    {
                        CodProv = payData.CodBene,
                        NroPpal = paymentOperation.NroUnico,
                        NroRegi = item.NroUnico,
                        TipoCxP = item.TipoDoc,
                        MontoDocA = item.DocumentAmount,
                        Monto = item.AmountToPay - (item.IVAWithholdingAmount + item.WithholdingAmount),
                        NumeroD = item.NumeroD,
                        Descrip = descrip,
                        FechaE = payData.FechaE,
                        FechaO = DateTime.Now,
                        EsReten = 0,
                        BaseReten = 0.00m,
                        CodOper = payData.CodOper,
                        BaseImpo = 0.00m,
                        TExento = 0.00m,
                        MtoTax = 0.00m,
                        RetenIVA = 0.00m
                    });

                    if(item.IVAWithholdingAmount > 0)
                    {
                        // This row hangs from the IVA header, and it carries the amount in both
                        // Monto and RetenIVA.
                        sapagcxp.Add(new SAPAGCXPEntity
                        {
                            CodProv = payData.CodBene,
                            NroPpal = saacxpWithholdingIVA.NroUnico,
                            NroRegi = item.NroUnico,
                            TipoCxP = item.TipoDoc,
                            MontoDocA = item.DocumentAmount,
                            Monto = item.IVAWithholdingAmount,
                            NumeroD = item.NumeroD,
                            Descrip = $"RETEN. IVA: {payData.IVAWithholdingNumber}",
                            FechaE = payData.FechaE,
                            FechaO = DateTime.Now,
                            EsReten = 1,
                            BaseReten = 0.00m,
                            CodOper = payData.CodOper,
                            BaseImpo = 0.00m,
                            TExento = 0.00m,
                            MtoTax = 0.00m,
                            RetenIVA = item.IVAWithholdingAmount
                        });
                    }
                    
                    if(item.WithholdingAmount > 0)
                    {
                        // Each ISLR concept becomes its own row on the ISLR header, with its code,
                        // taxable base and CodOper.
                        foreach(var withholding in item.Withholdings)
                        {
                            sapagcxp.Add(new SAPAGCXPEntity
                            {
                                CodProv = payData.CodBene,
                                NroPpal = saacxpWithholding.NroUnico,
                                NroRegi = item.NroUnico,
                                TipoCxP = item.TipoDoc,
                                MontoDocA = item.DocumentAmount,
                                Monto = withholding.Retencion,
                                NumeroD = item.NumeroD,
                                Descrip = withholding.Descripcion,
                                FechaE = payData.FechaE,
                                FechaO = DateTime.Now,
                                EsReten = 1,
                                BaseReten = withholding.BaseImponible,
                                CodOper = withholding.CodOper,
                                BaseImpo = 0.00m,
                                CodRete = withholding.Codigo,
                                TExento = 0.00m,
                                MtoTax = 0.00m,
                                RetenIVA = 0.00m
                            });
                        }
                    }
                }

                // Saving here assigns keys to the application rows before the instrument step.
                // Document balances are still unchanged at this point.
                _dbContext.SAPAGCXP.AddRange(sapagcxp);
                await _dbContext.SaveChangesAsync();

                List<SAIPACXPEntity> saipacxp = new();

                // Instruments are handled one at a time. A TipoIns 6 instrument is paid out of the
                // supplier's open advances, which produce its rows, rather than producing a row of
                // its own.
                foreach (var paymentInstrument in payData.PaymentInstruments)
                {
                    // When a TipoIns 6 instrument carries a changed rate, a type 50 row records
                    // the difference: the referential amount at the current rate minus the same
                    // amount at the original rate. 100 units at 42 now and 40 before give 200. Its
                    // Saldo is 0, so the advance query below never picks it up.
                    if (paymentInstrument.TipoIns == 6 && paymentInstrument.ExchangeRate != paymentInstrument.OriginalExchangeRate)
                    {
                        string numeroNC = "N/C " + paymentInstrument.FechaE.ToString("yyyyMMdd");
                        decimal montoNC = (paymentInstrument.ReferentialAmount * paymentInstrument.ExchangeRate) - (paymentInstrument.ReferentialAmount * paymentInstrument.OriginalExchangeRate);
                        var exchangeDifferenceOperation = new SAACXPEntity
                        {
                            CodSucu = "00000",
                            CodProv = payData.CodBene,
                            FechaI = DateTime.Now,
                            FechaE = paymentInstrument.FechaE,
                            NumeroD = numeroNC,
                            TipoCXP = "50", //ADE
                            FechaV = DateTime.Now,
                            FechaR = DateTime.Now,
                            FechaT = DateTime.Now,
                            CodEsta = payData.CodEsta,
                            Factor = paymentInstrument.ExchangeRate,
                            CodUsua = payData.CodUsua,
                            Document = "N/C por dif. cambiario",
                            Monto = montoNC,
                            MontoMEx = paymentInstrument.ReferentialAmount,
                            MontoNeto = montoNC,
                            Saldo = 0.00m,
                            SaldoMEx = 0.00m,
                            SaldoOrg = 0.00m,
                            SaldoAct = provider.Saldo,
                            TExento = montoNC,
                            FromTran = 1,
                            EsUnPago = 0,
                        };
                        _dbContext.SAACXP.Add(exchangeDifferenceOperation);
                    }
                    // The loop keeps taking the first advance the database returns with Saldo
                    // above 0.01 until the referential amount rounds to 0. Each pass uses at most
                    // that advance's SaldoMEx and saves, so the next query sees the reduced
                    // balance. 150 units against advances of 100 and 80 take 100, then 50.
                    while (paymentInstrument.TipoIns == 6
                        && Math.Round(paymentInstrument.ReferentialAmount, 2) > 0)
                    {
                        var advance = await _dbContext.SAACXP.Where(e => e.TipoCXP == "50" 
                            && e.CodProv == payData.CodBene 
                            && e.Saldo > 0.01m)
                                .FirstOrDefaultAsync();
                        if (advance != null)
                        {
                            var itemToPayAmount = paymentInstrument.ReferentialAmount;

                            // The amount taken is capped at the advance's foreign balance, so one
                            // pass never drives an advance below 0 in foreign units.
                            if (itemToPayAmount > advance.SaldoMEx)
                                itemToPayAmount = advance.SaldoMEx;

                            // The row is valued at the advance's own Factor, so 50 units from an
                            // advance booked at 40 give Monto 2000. Descrip and Refere name the
                            // advance that was consumed.
                            saipacxp.Add(new SAIPACXPEntity
                            {
                                NroPpal = paymentOperation.NroUnico,
                                CodTarj = paymentInstrument.CodTarj,
                                Descrip = advance.Document,
                                TipoPag = paymentInstrument.TipoIns,
                                Refere = advance.NumeroD,
                                TipoTra = 0,
                                FechaE = paymentInstrument.FechaE,
                                Monto = itemToPayAmount * advance.Factor,
                                RetencT = 0m,
                                Factor = (paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate),
                                MontoMEx = itemToPayAmount,
                            });

                            // Actualizar el SaldoMEx
                            advance.SaldoMEx -= itemToPayAmount;
                            // PagosA and the advance's Saldo are cut by the same local amount.
                            provider.PagosA -= itemToPayAmount * advance.Factor;
                            // With the example above, the advance and PagosA both lose 2000, and
                            // the advance's SaldoMEx loses 50.
                            advance.Saldo -= itemToPayAmount * advance.Factor;
                            // Once the foreign balance rounds to zero at two decimals, the local
                            // leftover is cleared.
                            if (Math.Round(advance.SaldoMEx, 2) == 0.00m && Math.Round(advance.Saldo, 2) > 0.00m)
                                advance.Saldo = 0.00m;
                            _dbContext.SAACXP.Update(advance);
                            await _dbContext.SaveChangesAsync();

                            // Lowering the instrument's remaining units is what ends the loop once
                            // it is covered.
                            paymentInstrument.ReferentialAmount -= itemToPayAmount;
                        }
                        else
                        {
                            // Running out of advances while units remain aborts the call, which
                            // rolls back the whole payment.
                            throw new Exception("No se encontró el documento de los anticipos.");
                        }
                    }
                    // Every other instrument type gets one row. Factor falls back to 1 when
                    // OriginalExchangeRate is 0.
                    if (paymentInstrument.TipoIns != 6)
                        saipacxp.Add(new SAIPACXPEntity
                        {
                            NroPpal = paymentOperation.NroUnico,
                            CodTarj = paymentInstrument.CodTarj,
                            Descrip = paymentInstrument.Descrip,
                            TipoPag = paymentInstrument.TipoIns,
                            Refere = paymentInstrument.Refere,
                            TipoTra = 0,
                            FechaE = paymentInstrument.FechaE,
                            Monto = paymentInstrument.Amount,
                            RetencT = 0m,
                            Factor = (paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate == 0 ? 1 : paymentInstrument.OriginalExchangeRate),
                            MontoMEx = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ReferentialAmount : 0.00m,
                            CodOper = payData.CodOper
                        });

                    // Bank movements follow the same rules as in RegisterAdvancePay. Here the
                    // amount is divided by the current rate for foreign instruments and by the
                    // original rate otherwise, or by 1 when that is 0. The note fields move down
                    // one slot when the first holds the rate text.
                    if (codCta != null && !string.IsNullOrEmpty(paymentInstrument.Clase))
                    {
                        var (bankEntity, success, message) = await _sbbancRepository.GetByCodBanc(paymentInstrument.Clase);
                        if (success)
                        {
                            if (bankEntity == null)
                                throw new Exception($"No se encontró el banco con código {paymentInstrument.Clase}. {message}");

                            var exchangeRate = paymentInstrument.OriginalExchangeRate > 1 ? paymentInstrument.ExchangeRate : paymentInstrument.OriginalExchangeRate == 0 ? 1 : paymentInstrument.OriginalExchangeRate;
                            var (_, transferSuccess, transferMessage) = await _bankRepository.TransferFromBankToAccount(
                                codCta,
                                bankEntity.CodBanc,
                                payData.CodBene,
                                payData.CodUsua,
                                provider.Descrip,
                                paymentInstrument.Amount / exchangeRate,
                                string.IsNullOrEmpty(paymentInstrument.Refere) ? paymentInstrument.FechaE.ToString("ddMMyy").PadLeft(7, '0') : paymentInstrument.Refere,
                                paymentInstrument.FechaE,
                                paymentInstrument.OriginalExchangeRate > 1 ? $"Factor: {exchangeRate}, Monto Ref. {paymentInstrument.ReferentialAmount}" : payData.Note1,
                                paymentInstrument.OriginalExchangeRate > 1 ? payData.Note1 : payData.Note2,
                                paymentInstrument.OriginalExchangeRate > 1 ? payData.Note2 : payData.Note3
                                );
                            if (!transferSuccess)
                                throw new Exception($"Error al registrar la operación bancaria: {transferMessage}");
                        }
                        else
                        {
                            throw new Exception($"No se encontró el banco con código {paymentInstrument.Clase}. {message}");
                        }
                    }
                }

                // The instrument rows, and any pending difference rows, are saved together.
                _dbContext.SAIPACXP.AddRange(saipacxp);
                await _dbContext.SaveChangesAsync();

                // Balances drop only here, after every row is saved. Each application row, whether
                // net, IVA or ISLR, reduces its document once. A document with Saldo 1000,
                // SaldoMEx 25 and Factor 40, settled by rows of 850, 120 and 30, ends with both at
                // 0.
                foreach (var pay in sapagcxp)
                {
                    var document = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);
                    if (document != null)
                    {
                        document.Saldo -= pay.Monto;
                        document.SaldoMEx -= (pay.Monto / document.Factor);

                        // As with advances, once the foreign balance rounds to zero at two
                        // decimals the local leftover is cleared.
                        if (Math.Round(document.SaldoMEx, 2) == 0.00m && Math.Round(document.Saldo, 2) > 0.00m)
                            document.Saldo = 0.00m;

                        _dbContext.SAACXP.Update(document);
                    }
                }
                await _dbContext.SaveChangesAsync();
                
                // The supplier balance drops by the gross AmountToPay, withholdings included.
                provider.Saldo -= payData.AmountToPay;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                // The nullable keys stay null when no difference note or excess advance was
                // created.
                return (paymentOperationNroUnico, exchangeDifferenceOperationNroUnico, advancesOperationNroUnico, true, string.Empty);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return (0, null, null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Records a debit note (type 21) that is applied to the listed documents in full, without
        /// withholdings, instruments or bank movements. Exchange-difference handling repeats
        /// RegisterDocumentsPay.
        /// </summary>
        public async Task<(int, int?, bool, string)> RegisterDebitNote(CxCPayDto payData)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                int? exchangeDifferenceOperationNroUnico = null;

                // The supplier row is read once, and each header built below copies its Saldo.
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == payData.CodBene);
                // Positive difference: a type 30 note with Saldo equal to the difference is added
                // as a detail line and is then paid down to 0 by the application loop below.
                if (payData.ApplyExchangeDifference && payData.ExchangeDifference > 0)
                {
                    string numeroNC = "N/C " + DateTime.Now.ToString("yyyyMMdd");
                    // Unlike the payment path, MontoMEx here is also the difference over
                    // ExchangeRate.
                    var exchangeDifferenceOperation = new SAACXPEntity
                    {
                        CodSucu = "00000",
                        TipoCXP = "30",//N/C
                        CodProv = payData.CodBene,
                        FechaI = DateTime.Now,
                        FechaE = payData.FechaE,
                        FechaV = DateTime.Now,
                        FechaR = DateTime.Now,
                        FechaT = DateTime.Now,
                        CodEsta = payData.CodEsta,
                        Factor = payData.ExchangeRate,
                        CodUsua = payData.CodUsua,
                        NumeroD = numeroNC,
                        Document = "N/D por dif. cambiario",
                        Monto = payData.ExchangeDifference,
                        MontoMEx = payData.ExchangeDifference / payData.ExchangeRate,
                        MontoNeto = payData.ExchangeDifference,
                        Saldo = payData.ExchangeDifference,
                        SaldoMEx = (payData.ExchangeDifference) / payData.ExchangeRate,
                        SaldoOrg = payData.ExchangeDifference,
                        SaldoAct = provider.Saldo + payData.ExchangeDifference,
                        TExento = payData.ExchangeDifference,
                        EsUnPago = 0,
                    };
                    _dbContext.SAACXP.Add(exchangeDifferenceOperation);
                    await _dbContext.SaveChangesAsync();

                    exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;
                    provider.Saldo += payData.ExchangeDifference;
                    payData.PaymentDetailed.Add(new CxCPayDetailedDto
                    {
                        NroUnico = exchangeDifferenceOperation.NroUnico,
                        NumeroD = numeroNC,
                        AmountToPay = payData.ExchangeDifference,
                        DocumentAmount = payData.ExchangeDifference,
                        OriginalExchangeRate = payData.ExchangeRate,
                        ActualExchangeRate = payData.ExchangeRate,
                    });

                }
                else if (payData.ApplyExchangeDifference && payData.ExchangeDifference < 0)
                {
                    string numeroND = "N/D " + DateTime.Now.ToString("yyyyMMdd");
                    var exchangeDifferenceOperation = new SAACXPEntity
                    {
                        CodSucu = "00000",
                        TipoCXP = "21", //N/D
                        CodProv = payData.CodBene,
                        FechaI = DateTime.Now,
                        FechaE = payData.FechaE,
                        FechaV = DateTime.Now,
                        FechaR = DateTime.Now,
                        FechaT = DateTime.Now,
                        CodEsta = payData.CodEsta,
                        Factor = payData.ExchangeRate,
                        CodUsua = payData.CodUsua,
                        NumeroD = numeroND,
                        Document = "N/D por dif. cambiario",
                        Monto = (payData.ExchangeDifference * -1),
                        MontoMEx = (payData.ExchangeDifference * -1) / payData.ExchangeRate,
                        MontoNeto = (payData.ExchangeDifference * -1),
                        Saldo = 0.00m,
                        SaldoMEx = 0.00m,
                        SaldoOrg = (payData.ExchangeDifference * -1),
                        SaldoAct = provider.Saldo - (payData.ExchangeDifference * -1),
                        TExento = (payData.ExchangeDifference * -1),
                        EsUnPago = 0,
                    };
                    _dbContext.SAACXP.Add(exchangeDifferenceOperation);
                    await _dbContext.SaveChangesAsync();

                    exchangeDifferenceOperationNroUnico = exchangeDifferenceOperation.NroUnico;

                    List<SAPAGCXPEntity> exchangeDifferenceOperationPagCXP = new();

                    foreach (var item in payData.PaymentDetailed)
                    {
                        string descrip = "N/C A";
                        // Same valuation as the payment path: 100 units at 40 originally and 38
                        // now give 200 to apply.
                        var montoN_C = item.ReferentialAmountToPay * item.OriginalExchangeRate - item.ReferentialAmountToPay * item.ActualExchangeRate;

                        if (item.TipoDoc == "10")
                            descrip += "FACTURA NRO. " + item.NumeroD;
                        else
                            descrip += "N/D NRO. " + item.NumeroD;

                        exchangeDifferenceOperationPagCXP.Add(new SAPAGCXPEntity
                        {
                            CodProv = payData.CodBene,
                            NroPpal = exchangeDifferenceOperation.NroUnico, // NroUnico de N/D dif. cambiario
                            NroRegi = item.NroUnico, // NroUnico de la factura de compra u N/C cliente pagada
                            TipoCxP = item.TipoDoc,
                            MontoDocA = item.DocumentAmount,
                            Monto = montoN_C, // Monto a Pagar
                            NumeroD = item.NumeroD,
                            Descrip = descrip,
                            FechaE = payData.FechaE, // Fecha de posteo
                            FechaO = DateTime.Now, // Fecha actual
                            EsReten = 0,
                            BaseReten = 0.00m,
                            CodOper = payData.CodOper, // Código de la operación
                            BaseImpo = 0.00m,
                            TExento = 0.00m,
                            MtoTax = 0.00m,
                            RetenIVA = 0.00m
                        });

                        // The rest of the line is left for the debit note's own application row.
                        item.AmountToPay -= montoN_C;
                    }

                    _dbContext.SAPAGCXP.AddRange(exchangeDifferenceOperationPagCXP);
                    await _dbContext.SaveChangesAsync();

                    // Each document loses the row's amount, and the same amount over its Factor in
                    // foreign units. Unlike the payment path, no rounding cleanup follows.
                    foreach (var pay in exchangeDifferenceOperationPagCXP)
                    {
                        var document = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);
                        if (document != null)
                        {
                            document.Saldo -= pay.Monto;
                            document.SaldoMEx -= (pay.Monto / document.Factor);

                            _dbContext.SAACXP.Update(document);
                        }
                    }

                    await _dbContext.SaveChangesAsync();

                    // This lowers the supplier balance by the absolute value of the difference.
                    provider.Saldo -= (payData.ExchangeDifference * -1);
                    _dbContext.SAPROV.Update(provider);
                    await _dbContext.SaveChangesAsync();
                }

                // The header takes the gross AmountToPay for Monto and MontoNeto, with no
                // withholding deduction. SaldoAct is the supplier balance after it, and EsUnPago
                // is 1 as for a payment.
                var debitNoteOperation = new SAACXPEntity
                {
                    CodSucu = "00000",
                    TipoCXP = "21", //N/D
                    CodProv = payData.CodBene,
                    FechaI = DateTime.Now,
                    FechaE = payData.FechaE,
                    FechaR = DateTime.Now,
                    FechaV = DateTime.Now,
                    FechaT = DateTime.Now,
                    BaseImpo = payData.TaxBase,
                    CodEsta = payData.CodEsta,
                    CodUsua = payData.CodUsua,
                    NumeroD = payData.NumeroD,
                    Document = payData.Document,
                    Monto = payData.AmountToPay,
                    MontoMEx = payData.AmountToPay / payData.ExchangeRate,
                    CodOper = payData.CodOper,
                    Factor = payData.ExchangeRate,
                    MontoNeto = payData.AmountToPay,
                    SaldoAct = provider.Saldo - payData.AmountToPay,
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
                    Notas10 = payData.Note10
                };

                // Saved first so that its NroUnico can be used as NroPpal by the application rows.
                _dbContext.SAACXP.Add(debitNoteOperation);
                await _dbContext.SaveChangesAsync();

                int debitNoteOperationNroUnico = debitNoteOperation.NroUnico;

                List<SAPAGCXPEntity> sapagcxp = new();

                // There is one application row per detail line for its full AmountToPay. No
                // withholding rows or instrument rows are written.
                foreach (var item in payData.PaymentDetailed)
                {
                    string descrip = string.Empty;
                    if (item.AmountToPay == item.DocumentAmount)
                        descrip = "PAGO A ";
                    else
                        descrip = "ABONO A ";

                    if (item.TipoDoc == "10")
                        descrip += "FACTURA NRO. " + item.NumeroD;
                    else
                        descrip += "N/C NRO. " + item.NumeroD;

                    sapagcxp.Add(new SAPAGCXPEntity
                    {
                        CodProv = payData.CodBene,
                        NroPpal = debitNoteOperation.NroUnico,
                        NroRegi = item.NroUnico,
                        TipoCxP = item.TipoDoc,
                        MontoDocA = item.DocumentAmount,
                        Monto = item.AmountToPay,
                        NumeroD = item.NumeroD,
                        Descrip = descrip,
                        FechaE = payData.FechaE,
                        FechaO = DateTime.Now,
                        EsReten = 0,
                        BaseReten = 0.00m,
                        CodOper = payData.CodOper,
                        BaseImpo = 0.00m,
                        TExento = 0.00m,
                        MtoTax = 0.00m,
                        RetenIVA = 0.00m
                    });
                }

                _dbContext.SAPAGCXP.AddRange(sapagcxp);
                await _dbContext.SaveChangesAsync();

                // Each application lowers its document's Saldo, and its SaldoMEx at that
                // document's Factor.
                foreach (var pay in sapagcxp)
                {
                    var document = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == pay.NroRegi);
                    if (document != null)
                    {
                        document.Saldo -= pay.Monto;
                        document.SaldoMEx -= (pay.Monto / document.Factor);

                        _dbContext.SAACXP.Update(document);
                    }
                }
                await _dbContext.SaveChangesAsync();

                // The supplier balance drops by the same gross amount the header records.
                provider.Saldo -= payData.AmountToPay;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                return (debitNoteOperationNroUnico, exchangeDifferenceOperationNroUnico, true, string.Empty);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return (0, null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Books one SAACXP document of the caller's TipoOpe with its whole total open, and raises
        /// the supplier's Saldo by that total. Returns the new NroUnico.
        /// </summary>
        public async Task<(int, bool, string)> RegisterCreditNote(RegisterInvoiceDto invoice)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == invoice.CodBene);    

                // MontoNeto is Total minus MtoTax. Monto, Saldo and SaldoOrg start at Total, and
                // the MEx fields divide by Factor. A Total of 1160 with 160 of tax at factor 40
                // gives MontoNeto 1000 and MontoMEx 29.
                var invoiceOperation = new SAACXPEntity
                {
                    CodSucu = "00000",
                    TipoCXP = invoice.TipoOpe,
                    CodProv = invoice.CodBene,
                    FechaI = DateTime.Now,
                    FechaE = invoice.InvoiceDate,
                    FechaV = invoice.ExpirationDate,
                    FechaR = DateTime.Now,
                    FechaT = DateTime.Now,
                    CodEsta = invoice.CodEsta,
                    Factor = invoice.Factor,
                    CodUsua = invoice.CodUsua,
                    NumeroD = invoice.NumeroD,
                    NroCtrol = invoice.NroCtrol,
                    Document = invoice.Document,
                    Monto = invoice.Total,
                    MontoMEx = invoice.Total / invoice.Factor,
                    MontoNeto = invoice.Total - invoice.MtoTax,
                    Saldo = invoice.Total,
                    SaldoMEx = invoice.Total / invoice.Factor,
                    SaldoOrg = invoice.Total,
                    SaldoAct = provider.Saldo + invoice.Total,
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
                    Notas10 = invoice.Nota10,
                };
                // The header insert and the supplier update go out in one SaveChangesAsync, and
                // NroUnico is read after that save.
                _dbContext.SAACXP.Add(invoiceOperation);
                provider.Saldo += invoice.Total;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                return (invoiceOperation.NroUnico, true, string.Empty);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return (0, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }

        /// <summary>
        /// Returns true when no row of the IVA purchase-book view has a withholding number whose
        /// part after the first six characters equals number. RegisterDocumentsPay uses the same
        /// test when it advances PrxRetenIVA.
        /// </summary>
        public bool VerifyAvailabilityOfTheIVAWithholdingNumber(string number)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // The comparison runs in the database over the NRORETENCION column.
                var doc = _dbContext.VW_ADM_LIBROIVACOMPRAS.FirstOrDefault(e => e.NRORETENCION.Substring(6, e.NRORETENCION.Length - 6) == number);

                return doc == null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Lists a supplier's IVA withholdings. Each application row marked EsReten is joined to
        /// its type 81 header and to the document it was applied to.
        /// </summary>
        public async Task<(ICollection<WithholdingDto>, bool, string)> GetIVAWithholdingsByCodProv(string codProv)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // There is one row per application, so a withholding spread over three documents
                // appears three times. DocumentNumber gets COM for type 10 and N/C otherwise. The
                // newest withholding date comes first, using FechaR when it is present.
                var query = @"
SELECT SCRET.NroUnico AS ID,
	   SCRET.NumeroD AS WithholdingNumber,
	   IIF(SCFAC.TipoCXP = '10', 'COM ', 'N/C ') + SCFAC.NumeroD AS DocumentNumber,
	   ISNULL(SCRET.FechaR, SCRET.FechaE) AS WithholdingDate,
	   SCFAC.BaseImpo AS TaxableBase,
	   SCFAC.MtoTax AS TaxAmount,
	   SP.Monto AS WithholdingAmount
FROM SAPAGCXP SP
JOIN SAACXP SCRET
	ON SCRET.NroUnico = SP.NroPpal
JOIN SAACXP SCFAC
	ON SCFAC.NroUnico = SP.NroRegi
WHERE SCFAC.CodProv = @p0
AND SP.EsReten = 1
AND SCRET.TipoCxP = '81'
ORDER BY ISNULL(SCRET.FechaR, SCRET.FechaE) DESC
";
                var retentions = await _dbContext.Database.SqlQueryRaw<WithholdingDto>(query, codProv).ToListAsync();

                return (retentions, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Same shape as the IVA list, but it keeps withholding headers of any type other than 81.
        /// </summary>
        public async Task<(ICollection<WithholdingDto>, bool, string)> GetISLRWithholdingsByCodProv(string codProv)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                // There is one row per concept line, so an ISLR withholding with two concepts on
                // one document appears twice.
                var query = @"
SELECT SCRET.NroUnico AS ID,
	   SCRET.NumeroD AS WithholdingNumber,
	   IIF(SCFAC.TipoCXP = '10', 'COM ', 'N/C ') + SCFAC.NumeroD AS DocumentNumber,
	   ISNULL(SCRET.FechaR, SCRET.FechaE) AS WithholdingDate,
	   SCFAC.BaseImpo AS TaxableBase,
	   SCFAC.MtoTax AS TaxAmount,
	   SP.Monto AS WithholdingAmount
FROM SAPAGCXP SP
JOIN SAACXP SCRET
	ON SCRET.NroUnico = SP.NroPpal
JOIN SAACXP SCFAC
	ON SCFAC.NroUnico = SP.NroRegi
WHERE SCFAC.CodProv = @p0
AND SP.EsReten = 1
AND SCRET.TipoCxP != '81'
ORDER BY ISNULL(SCRET.FechaR, SCRET.FechaE) DESC
";
                var retentions = await _dbContext.Database.SqlQueryRaw<WithholdingDto>(query, codProv).ToListAsync();

                return (retentions, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Undoes an IVA withholding by its number. Every document it was applied to gets the
        /// amount back and any related purchase data is restored. The application rows and the
        /// header are then deleted, and the supplier's Saldo rises by the header's Monto.
        /// </summary>
        public async Task<(bool, string)> ReverseIVAWithholding(string numeroR)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                // Selects the application rows of every header with this NumeroD and EsReten 1,
                // together with the document each row was applied to.
                var queryDoc = @"
SELECT SP.NroRegi, SP.Monto FROM SAPAGCXP SP
JOIN SAACXP SC
	ON SC.NroUnico = SP.NroPpal
WHERE SC.NumeroD = @p0
AND SC.EsReten = 1
";
                var documents = await _dbContext.Database.SqlQueryRaw<ReverseWithholdingDto>(queryDoc, numeroR).ToListAsync();
                foreach (var document in documents)
                {
                    var documentOrigin = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == document.NroRegi);
                    // Saldo and SaldoMEx rise by the applied amount, at the document's Factor.
                    // RetenIVA is set to 0 rather than reduced.
                    documentOrigin.Saldo += document.Monto;
                    documentOrigin.SaldoMEx += document.Monto / documentOrigin.Factor;
                    documentOrigin.RetenIVA = 0;
                    _dbContext.SAACXP.Update(documentOrigin);
                    // A TipoPag 7 instrument on the matching TipoCom H purchase, if found, is
                    // removed. The purchase then loses that amount from RetenIVA and Contado,
                    // gains it in Credito, and has its NumeroR cleared.
                    var paymentInstrument = await _dbContext.SAIPACOM.FirstOrDefaultAsync(e => e.NumeroD == documentOrigin.NumeroD && e.CodProv == documentOrigin.CodProv && e.TipoCom == "H" && e.TipoPag == 7);
                    if (paymentInstrument != null)
                    {
                        _dbContext.SAIPACOM.Remove(paymentInstrument);
                        var purchase = await _dbContext.SACOMP.FirstOrDefaultAsync(e => e.NumeroD == documentOrigin.NumeroD && e.CodProv == documentOrigin.CodProv && e.TipoCom == "H");
                        if (purchase != null)
                        {
                            purchase.RetenIVA -= paymentInstrument.Monto;
                            purchase.Contado -= paymentInstrument.Monto;
                            purchase.Credito += paymentInstrument.Monto;
                            purchase.NumeroR = null;
                            _dbContext.SACOMP.Update(purchase);
                        }
                    }
                    // Saved once per document, so each restored document is written before the
                    // next one is read.
                    await _dbContext.SaveChangesAsync();
                }
                // The header is found by number and type 81, and its NroUnico selects the
                // application rows to delete.
                var saacxpWithholding = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NumeroD == numeroR && e.TipoCXP == "81");
                var sapagcxpWithholding = await _dbContext.SAPAGCXP.Where(e => e.NroPpal == saacxpWithholding.NroUnico).ToListAsync();
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == saacxpWithholding.CodProv);

                // The application rows are deleted before the header, so no row is left pointing
                // to a removed header.
                _dbContext.SAPAGCXP.RemoveRange(sapagcxpWithholding);
                await _dbContext.SaveChangesAsync();

                // The supplier's balance rises by the withheld amount the header recorded.
                provider.Saldo += saacxpWithholding.Monto;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                // The header is removed last, in its own save, after its application rows are
                // gone.
                _dbContext.SAACXP.Remove(saacxpWithholding);
                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Undoes an ISLR withholding by its number, following the same steps as the IVA reversal
        /// but restoring CancelI and TipoPag 8 instruments instead.
        /// </summary>
        public async Task<(bool, string)> ReverseISLRWithholding(string numeroR)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                var queryDoc = @"
SELECT SP.NroRegi, SP.Monto FROM SAPAGCXP SP
JOIN SAACXP SC
	ON SC.NroUnico = SP.NroPpal
WHERE SC.NumeroD = @p0
AND SC.EsReten = 1
";
                var documents = await _dbContext.Database.SqlQueryRaw<ReverseWithholdingDto>(queryDoc, numeroR).ToListAsync();
                foreach (var document in documents)
                {
                    var documentOrigin = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == document.NroRegi);
                    documentOrigin.Saldo += document.Monto;
                    documentOrigin.SaldoMEx += document.Monto / documentOrigin.Factor;
                    // The document's CancelI drops by the amount that was applied.
                    documentOrigin.CancelI -= document.Monto;
                    _dbContext.SAACXP.Update(documentOrigin);
                    // All TipoPag 8 instruments on the matching purchase are removed. The
                    // purchase's CancelI is set to 0, and their sum moves from Contado to Credito.
                    var paymentInstruments = await _dbContext.SAIPACOM.Where(e => e.NumeroD == documentOrigin.NumeroD && e.CodProv == documentOrigin.CodProv && e.TipoCom == "H" && e.TipoPag == 8).ToListAsync();
                    if (paymentInstruments != null)
                    {
                        _dbContext.SAIPACOM.RemoveRange(paymentInstruments);
                        var purchase = await _dbContext.SACOMP.FirstOrDefaultAsync(e => e.NumeroD == documentOrigin.NumeroD && e.CodProv == documentOrigin.CodProv && e.TipoCom == "H");
                        
                        if (purchase != null)
                        {
                            purchase.CancelI = 0.00m;
                            purchase.Contado -= paymentInstruments.Sum(e => e.Monto);
                            purchase.Credito += paymentInstruments.Sum(e => e.Monto);
                            _dbContext.SACOMP.Update(purchase);
                        }
                    }
                    await _dbContext.SaveChangesAsync();
                }
                // The ISLR header is the one with this number, the withholding flag set, and a
                // type other than 81.
                var saacxpWithholding = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NumeroD == numeroR && e.TipoCXP != "81" && e.EsReten == 1);
                var sapagcxpWithholding = await _dbContext.SAPAGCXP.Where(e => e.NroPpal == saacxpWithholding.NroUnico).ToListAsync();
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == saacxpWithholding.CodProv);

                // Every application row goes, one per concept.
                _dbContext.SAPAGCXP.RemoveRange(sapagcxpWithholding);
                await _dbContext.SaveChangesAsync();

                // As in the IVA reversal, the supplier balance rises by the header's Monto.
                provider.Saldo += saacxpWithholding.Monto;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                _dbContext.SAACXP.Remove(saacxpWithholding);

                await _dbContext.SaveChangesAsync();
                await transaction.CommitAsync();
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                return (false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Builds the detail view of one SAACXP document. When a TipoCom H purchase with the same
        /// number and supplier exists, its items, its instruments and most header figures come from
        /// the purchase; otherwise they come from the SAACXP row and the lists stay empty.
        /// </summary>
        public async Task<(DocumentDetailedDto, bool, string)> GetInvoicesDetail(int nrounico)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                var invoiceToPay = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == nrounico);
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == invoiceToPay.CodProv);
                var invoice = await _dbContext.SACOMP.FirstOrDefaultAsync(e => e.NumeroD == invoiceToPay.NumeroD && e.CodProv == invoiceToPay.CodProv && e.TipoCom == "H");
                List<DocumentDetailedItemDto> items = new();
                List<DocumentDetailedPaymentInstrumentDto> paymentInstruments = new();
                if (invoice != null)
                {
                    // Ref columns divide by the purchase Factor passed as @p0, so a TotalItem of
                    // 400 at factor 40 gives a TotalRef of 10. @p1 and @p2 receive the number and
                    // supplier.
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
FROM SAITEMCOM
WHERE NumeroD = @p1
AND CodProv = @p2
AND TipoCom = 'H'
";
                    items = await _dbContext.Database.SqlQueryRaw<DocumentDetailedItemDto>(queryItems, invoice.Factor, invoice.NumeroD, invoice.CodProv).ToListAsync();
                    // The instrument rows come from the purchase's own SAIPACOM rows, not from
                    // SAIPACXP.
                    var queryPI = @"
SELECT CodTarj AS Codigo,
	   Descrip AS Descripcion,
	   Refere AS Referencia,
	   Monto AS Monto,
	   MontoMEx AS MontoRef,
	   Factor
FROM SAIPACOM
WHERE NumeroD = @p0
AND CodProv = @p1
AND TipoCom = 'H'
";
                    paymentInstruments = await _dbContext.Database.SqlQueryRaw<DocumentDetailedPaymentInstrumentDto>(queryPI, invoice.NumeroD, invoice.CodProv).ToListAsync();
                }
                // Missing purchase dates fall back to the current time. Without a purchase, the
                // discounts and freight are 0 and TGravable comes from BaseImpo.
                // RepresentateProveedor always comes from the supplier.
                var documentDetailed = new DocumentDetailedDto
                {
                    NroUnico = invoiceToPay.NroUnico,
                    TipoDoc = invoiceToPay.TipoCXP,
                    NroCtrol = invoice == null ? invoiceToPay.NroCtrol : invoice.NroCtrol,
                    NumeroD = invoice == null ? invoiceToPay.NumeroD : invoice.NumeroD,
                    Detalle = invoiceToPay.Document,
                    ID3 = invoiceToPay.ID3,
                    DescripProveedor = invoiceToPay.Descrip,
                    RepresentateProveedor = provider.Represent,
                    Nota1 = invoice == null ? invoiceToPay.Notas1 : invoice.Notas1,
                    Nota2 = invoice == null ? invoiceToPay.Notas2 : invoice.Notas2,
                    Nota3 = invoice == null ? invoiceToPay.Notas3 : invoice.Notas3,
                    Nota4 = invoice == null ? invoiceToPay.Notas4 : invoice.Notas4,
                    Nota5 = invoice == null ? invoiceToPay.Notas5 : invoice.Notas5,
                    Nota6 = invoice == null ? invoiceToPay.Notas6 : invoice.Notas6,
                    Nota7 = invoice == null ? invoiceToPay.Notas7 : invoice.Notas7,
                    Nota8 = invoice == null ? invoiceToPay.Notas8 : invoice.Notas8,
                    Nota9 = invoice == null ? invoiceToPay.Notas9 : invoice.Notas9,
                    Nota10 = invoice == null ? invoiceToPay.Notas10 : invoice.Notas10,
                    Posteo = invoice == null ? invoiceToPay.FechaE : invoice.FechaE ?? DateTime.Now,
                    Emision = invoice == null ? invoiceToPay.FechaI : invoice.FechaI ?? DateTime.Now,
                    Vence = invoice == null ? invoiceToPay.FechaV ?? DateTime.Now : invoice.FechaV ?? DateTime.Now,
                    CodOper = invoice == null ? invoiceToPay.CodOper : invoice.CodOper,
                    Factor = invoice == null ? invoiceToPay.Factor : invoice.Factor,
                    Subtotal = invoice == null ? invoiceToPay.Monto : invoice.Monto,
                    PrimerDescto = invoice == null ? 0.00m : invoice.Descto1,
                    SegundoDescto = invoice == null ? 0.00m : invoice.Descto2,
                    Fletes = invoice == null ? 0.00m : invoice.Fletes,
                    TExento = invoice == null ? invoiceToPay.TExento : invoice.TExento,
                    TGravable = invoice == null ? invoiceToPay.BaseImpo : invoice.TGravable,
                    MtoTax = invoice == null ? invoiceToPay.MtoTax : invoice.MtoTax,
                    Items = items,
                    PaymentInstruments = paymentInstruments,
                };
                return (documentDetailed, true, string.Empty);
            }
            catch (Exception ex)
            {
                return (null, false, ex.InnerException == null ? ex.Message : ex.InnerException.Message);
            }
        }
        /// <summary>
        /// Returns true when no withholding header of a type other than 81 has exactly this
        /// NumeroD. A null or empty result counts as free.
        /// </summary>
        public bool VerifyAvailabilityOfTheISLRWithholdingNumber(string number)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            try
            {
                var query = @"
SELECT NumeroD as Value FROM SAACXP
WHERE NumeroD = @p0
AND EsReten = 1
AND TipoCxP != '81'
";
                var docs = _dbContext.Database.SqlQueryRaw<string>(query, number).FirstOrDefault();
                return string.IsNullOrEmpty(docs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Writes edited detail fields back to the supplier, to the matching purchase when there is
        /// one, and to the SAACXP row, all in one transaction. Saldo and SaldoMEx are not changed,
        /// even when the totals are.
        /// </summary>
        public async Task<(bool, string)> UpdateInvoice(DocumentDetailedDto document)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var _dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                var invoiceToPay = await _dbContext.SAACXP.FirstOrDefaultAsync(e => e.NroUnico == document.NroUnico);
                var provider = await _dbContext.SAPROV.FirstOrDefaultAsync(e => e.CodProv == invoiceToPay.CodProv);
                var invoice = await _dbContext.SACOMP.FirstOrDefaultAsync(e => e.NumeroD == invoiceToPay.NumeroD && e.CodProv == invoiceToPay.CodProv && e.TipoCom == "H");
                // Represent is stored on the supplier, so the change shows on every document of
                // that supplier that GetInvoicesDetail returns.
                provider.Represent = document.RepresentateProveedor;
                _dbContext.SAPROV.Update(provider);
                await _dbContext.SaveChangesAsync();
                if (invoice != null)
                {
                    invoice.NroCtrol = document.NroCtrol;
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
                    // The purchase total is rebuilt as exempt plus taxable plus tax, and MontoMEx
                    // as that total over the new Factor. 200 + 1000 + 160 at 40 gives 1360 and 34.
                    invoice.MtoTotal = document.TExento + document.TGravable + document.MtoTax;
                    invoice.MontoMEx = invoice.MtoTotal / invoice.Factor;
                    _dbContext.SACOMP.Update(invoice);
                    await _dbContext.SaveChangesAsync();
                }
                invoiceToPay.NroCtrol = document.NroCtrol;
                invoiceToPay.Document = document.Detalle;
                invoiceToPay.ID3 = document.ID3;
                invoiceToPay.Descrip = document.DescripProveedor;
                invoiceToPay.Notas1 = document.Nota1;
                invoiceToPay.Notas2 = document.Nota2;
                invoiceToPay.Notas3 = document.Nota3;
                invoiceToPay.Notas4 = document.Nota4;
                invoiceToPay.Notas5 = document.Nota5;
                invoiceToPay.Notas6 = document.Nota6;
                invoiceToPay.Notas7 = document.Nota7;
                invoiceToPay.Notas8 = document.Nota8;
                invoiceToPay.Notas9 = document.Nota9;
                invoiceToPay.Notas10 = document.Nota10;
                invoiceToPay.FechaE = document.Posteo;
                invoiceToPay.FechaI = document.Emision;
                invoiceToPay.FechaV = document.Vence;
                invoiceToPay.CodOper = document.CodOper;
                invoiceToPay.Factor = document.Factor;
                // MontoNeto is the subtotal plus freight minus both discounts, while Monto is
                // exempt plus taxable plus tax. A subtotal of 1000 with freight of 50 and
                // discounts of 30 and 20 gives MontoNeto 1000.
                invoiceToPay.MontoNeto = document.Subtotal + document.Fletes - (document.PrimerDescto + document.SegundoDescto);
                invoiceToPay.TExento = document.TExento;
                invoiceToPay.BaseImpo = document.TGravable;
                invoiceToPay.MtoTax = document.MtoTax;
                invoiceToPay.Monto = document.TExento + document.TGravable + document.MtoTax;
                // MontoMEx is recomputed from the new Monto and Factor. SaldoMEx keeps its old
                // value.
                invoiceToPay.MontoMEx = invoiceToPay.Monto / invoiceToPay.Factor;
                _dbContext.SAACXP.Update(invoiceToPay);
                await _dbContext.SaveChangesAsync();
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
