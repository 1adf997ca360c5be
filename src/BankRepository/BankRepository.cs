/*
 * Records bank movements as balanced double-entry rows inside one database transaction per call.
 * Each public method builds SBTRAN header rows, SBDTRN detail lines and one SBDIFE row, changes
 * the current balance on the affected SBBANC rows, and advances the counters in SBCONF. Every call
 * begins its own child Autofac lifetime scope and resolves a fresh ApplicationDbContext from it,
 * so calls share no context or tracked entities. The operation number comes from SBCONF.NOpe1,
 * read under a lock. Incoming operations take their voucher number from NOpe4 and outgoing ones
 * from NOpe5, and both counters are bumped before commit. Any failure rolls the whole call back
 * and is returned as a tuple with Success false, not thrown.
 */
using Autofac;
using Entities.AppDtos;
using Entities.SAINTEntities;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;
using Repository.SAESTARepository;

namespace Repository.BankRepository
{
    /// <summary>
    /// Primary constructor. The root scope is kept only to start a nested scope per call. The
    /// SAESTA repository is used only for GetCurrentCodEsta.
    /// </summary>
    public class BankRepository(ILifetimeScope scope, ISAESTARepository saestaRepository) : IBankRepository
    {
        /// <summary>
        /// Nothing is resolved from this scope directly. Each method begins a child scope, so the
        /// context it resolves is disposed together with that child.
        /// </summary>
        private readonly ILifetimeScope _scope = scope;
        /// <summary>
        /// Called once per operation, and every row of that operation is stamped with the same
        /// CodEsta value.
        /// </summary>
        private readonly ISAESTARepository _saestaRepository = saestaRepository;

        /// <summary>
        /// Deposits amount from an account into a bank. It writes one "+" header with CDCD 2, two
        /// detail lines that cancel each other, one SBDIFE row, and raises the bank's SaldoAct by
        /// amount. SBCTAS is only read, for the account code and description; no account balance is
        /// changed. On success it returns the operation number.
        /// </summary>
        public async Task<(int Id, bool Success, string Message)> TransferFromAccountToBank(
            string codAccount, string codBank, string codBene, string codUsua, string description, decimal amount,
            string document, DateTime operationDate, string commentary1, string commentary2, string commentary3)
        {
            // The `using var` declarations are disposed in reverse order on every exit path: first
            // the transaction, then the context, then the scope.
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            // The raw SQL update and SaveChangesAsync both run on this context's connection, so
            // both fall under this one transaction.
            using var transaction = dbContext.Database.BeginTransaction();

            try
            {
                // With no matching account, `account` is null. The `!` further down only silences
                // the compiler, so reading account.CodCta throws NullReferenceException, which the
                // catch turns into a failed result.
                var account = await dbContext.SBCTAS.FirstOrDefaultAsync(e => e.CodCta == codAccount);
                // A missing bank leaves `bank` null, and the SaldoAct update below then throws
                // inside the try.
                var bank = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBank);
                // Assumes SBCONF holds exactly one row with the counters. With no row, conf is
                // null and the next line throws inside the try.
                // The row is read under an update lock held until commit, so a concurrent operation
                // waits here instead of reading the same counters.
                var conf = await dbContext.SBCONF.FromSqlRaw("SELECT * FROM SBCONF WITH (UPDLOCK)").FirstOrDefaultAsync();
                // This is the value before the increment. For example, if NOpe1 is 57, every row
                // gets NOpe 57, the counter becomes 58, and the method returns 57.
                int nOpe = conf.NOpe1;
                // NOpe4 is the voucher counter for incoming movements. The bank-to-account method
                // reads NOpe5 instead.
                int nroComp = conf.NOpe4;
                var codEsta = _saestaRepository.GetCurrentCodEsta();
                // One timestamp is reused for Fecha, FechaLib, FecConc and all SBDIFE dates, so
                // every row of the operation carries the same date.
                var transferDate = operationDate;

                // AOD "+" and CDCD 2 mark the entry as incoming. CRefer is "!" plus the account
                // code. Monto keeps amount's sign while MtoCr is its absolute value: 150 gives
                // Monto 150 and MtoCr 150, and -150 gives Monto -150 and MtoCr 150.
                var sbtran = new SBTRANEntity
                {
                    CodBanc = codBank,
                    CodBene = codBene,
                    Fecha = transferDate,
                    AOD = "+",
                    NOpe = nOpe,
                    NroComp = nroComp,
                    OpeRel = 0,
                    CRefer = $"!{account!.CodCta}",
                    CodEsta = codEsta,
                    CodUsua = codUsua,
                    Comentario1 = commentary1,
                    Comentario2 = commentary2,
                    Comentario3 = commentary3,
                    CodSucu = "00000",
                    FechaLib = transferDate,
                    CDCD = 2,
                    Descripcion = description,
                    Documento = document,
                    OBCP = "B",
                    FecConc = transferDate,
                    Monto = amount,
                    MtoCr = Math.Abs(amount)
                };

                List<SBDTRNEntity> sbdtrn = [
                    new() {
                        CodBanc = codBank,
                        NOpe = nOpe,
                        NLinea = 0,
                        CodCta = codBank,
                        EsCuenta = 0,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 2,
                        EncOpe = 1,
                        Fecha = transferDate,
                        Descripcion = description,
                        Monto = amount * -1,
                        MtoDb = Math.Abs(amount)
                    },
                    new() {
                        CodBanc = codBank,
                        NOpe = nOpe,
                        NLinea = 1,
                        CodCta = codAccount,
                        EsCuenta = 0,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 2,
                        EncOpe = 0,
                        Fecha = transferDate,
                        Descripcion = account.Descripcion,
                        Monto = amount,
                        MtoCr = Math.Abs(amount)
                    }
                ];

                // The single SBDIFE row repeats description into TipoPgo, DescPgo and Descripcion,
                // and document into Documento and DctoPgo. Monto and MontoE both equal amount.
                var sbdife = new SBDIFEEntity
                {
                    CodBanc = codBank,
                    NOpe = nOpe,
                    NLinea = 0,
                    CodUsua = codUsua,
                    CDCD = 2,
                    Documento = document,
                    DctoPgo = document,
                    TipoPgo = description,
                    DescPgo = description,
                    Descripcion = description,
                    Fecha = transferDate,
                    FechaLib = transferDate,
                    FechaC = transferDate,
                    FechaT = transferDate,
                    Monto = amount,
                    TipoOpe = 1,
                    MontoE = amount
                };

                // This only changes the tracked entity in memory. SaveChangesAsync below writes
                // it.
                bank.SaldoAct += amount;

                // ExecuteSqlRawAsync runs against the database at once, outside the change
                // tracker, and increments both counters that were read above. A rollback in the
                // catch undoes it along with everything else.
                await dbContext.Database.ExecuteSqlRawAsync("UPDATE SBCONF SET NOpe1 += 1, NOpe4 += 1");
                // Update marks the whole bank entity as Modified, so all its columns are written
                // on save.
                dbContext.SBBANC.Update(bank);
                dbContext.SBTRAN.Add(sbtran);
                dbContext.SBDTRN.AddRange(sbdtrn);
                dbContext.SBDIFE.Add(sbdife);

                // Writes the new balance plus four new rows (one SBTRAN, two SBDTRN, one SBDIFE)
                // in a single call.
                await dbContext.SaveChangesAsync();

                // Until this commit, the counter bump, the balance and the new rows can all still
                // be undone together.
                await transaction.CommitAsync();

                return (nOpe, true, string.Empty);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                // Prefers the inner exception's message, which is where a database error wrapped
                // by EF's update exception usually carries its text. Only one level is unwrapped.
                return (0, false, error.InnerException == null ? error.Message : error.InnerException.Message);
            }
        }

        /// <summary>
        /// Withdraws amount from a bank toward an account, mirroring the deposit method. It uses
        /// AOD "-", CDCD 3 and the NOpe5 voucher counter. The header Monto is negated with MtoDb,
        /// the bank's SaldoAct falls by amount, and the beneficiary text fills the description
        /// fields.
        /// </summary>
        public async Task<(int Id, bool Success, string Message)> TransferFromBankToAccount(
            string codAccount, string codBank, string codBene, string codUsua, string beneficiary, decimal amount,
            string document, DateTime operationDate, string commentary1, string commentary2, string commentary3)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = dbContext.Database.BeginTransaction();

            try
            {
                // A missing account or bank ends in a NullReferenceException inside the try, as in
                // the deposit method.
                var account = await dbContext.SBCTAS.FirstOrDefaultAsync(e => e.CodCta == codAccount);
                var bank = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBank);
                var conf = await dbContext.SBCONF.FromSqlRaw("SELECT * FROM SBCONF WITH (UPDLOCK)").FirstOrDefaultAsync();
                int nOpe = conf.NOpe1;
                // NOpe5 is the outgoing voucher counter, incremented together with NOpe1 before
                // the commit.
                int nroComp = conf.NOpe5;
                var codEsta = _saestaRepository.GetCurrentCodEsta();
                var transferDate = operationDate;

                // The header amount is negative. For example, 80 gives Monto -80 and MtoDb 80.
                // CRefer is "!" plus the account code, as in the deposit.
                var sbtran = new SBTRANEntity
                {
                    CodBanc = codBank,
                    CodBene = codBene,
                    Fecha = transferDate,
                    AOD = "-",
                    NOpe = nOpe,
                    NroComp = nroComp,
                    OpeRel = 0,
                    Comentario1 = commentary1,
                    Comentario2 = commentary2,
                    Comentario3 = commentary3,
                    CRefer = $"!{account!.CodCta}",
                    CodEsta = codEsta,
                    CodUsua = codUsua,
                    CodSucu = "00000",
                    FechaLib = transferDate,
                    CDCD = 3,
                    Descripcion = beneficiary,
                    Documento = document,
                    OBCP = "B",
                    FecConc = transferDate,
                    Monto = amount * -1,
                    MtoDb = Math.Abs(amount)
                };

                List<SBDTRNEntity> sbdtrn = [
                    new() {
                        CodBanc = codBank,
                        NOpe = nOpe,
                        NLinea = 0,
                        CodCta = codBank,
                        EsCuenta = 0,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 3,
                        EncOpe = 1,
                        Fecha = transferDate,
                        Descripcion = beneficiary,
                        Monto = amount,
                        MtoCr = Math.Abs(amount)
                    },
                    new() {
                        CodBanc = codBank,
                        NOpe = nOpe,
                        NLinea = 1,
                        CodCta = codAccount,
                        EsCuenta = 0,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 3,
                        EncOpe = 0,
                        Fecha = transferDate,
                        Descripcion = account.Descripcion,
                        Monto = amount * -1,
                        MtoDb = Math.Abs(amount)
                    }
                ];

                // Monto and MontoE are both -amount, matching the outgoing direction of the
                // header.
                var sbdife = new SBDIFEEntity
                {
                    CodBanc = codBank,
                    NOpe = nOpe,
                    NLinea = 0,
                    CodUsua = codUsua,
                    CDCD = 3,
                    Documento = document,
                    DctoPgo = document,
                    TipoPgo = beneficiary,
                    DescPgo = beneficiary,
                    Descripcion = beneficiary,
                    Fecha = transferDate,
                    FechaLib = transferDate,
                    Monto = amount * -1,
                    TipoOpe = 1,
                    FechaC = transferDate,
                    FechaT = transferDate,
                    MontoE = amount * -1,
                };

                // For amount 80, the bank's SaldoAct drops by 80 once SaveChangesAsync runs.
                bank.SaldoAct -= amount;

                // Advances NOpe1 and NOpe5, the same two counters whose values were read above.
                await dbContext.Database.ExecuteSqlRawAsync("UPDATE SBCONF SET NOpe1 += 1, NOpe5 += 1");
                dbContext.SBBANC.Update(bank);
                dbContext.SBTRAN.Add(sbtran);
                dbContext.SBDTRN.AddRange(sbdtrn);
                dbContext.SBDIFE.Add(sbdife);

                await dbContext.SaveChangesAsync();

                await transaction.CommitAsync();

                return (nOpe, true, string.Empty);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                // On failure the returned Id is 0 and the message follows the same inner-exception
                // rule as the deposit method.
                return (0, false, error.InnerException == null ? error.Message : error.InnerException.Message);
            }
        }

        /// <summary>
        /// Moves amount from one bank to another under a single operation number. Each bank gets
        /// its own header: "+" with CDCD 2 for the destination and "-" with CDCD 3 for the source.
        /// Each bank also gets two cancelling detail lines. Only the destination gets an SBDIFE
        /// row. NOpe1 and NOpe4 advance once.
        /// </summary>
        public async Task<(int Id, bool Success, string Message)> TransferFromBankToBank(
            string codBankFrom, string codBankTo, string codBene, string codUsua, string description, decimal amount,
            string document, DateTime operationDate, string commentary1, string commentary2, string commentary3)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = dbContext.Database.BeginTransaction();

            try
            {
                // Here the counter row is locked before either bank row is read.
                var conf = await dbContext.SBCONF.FromSqlRaw("SELECT * FROM SBCONF WITH (UPDLOCK)").FirstOrDefaultAsync();
                // If either code has no row, bankFrom.Descripcion or a SaldoAct update throws, and
                // the call rolls back.
                var bankFrom = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBankFrom);
                var bankTo = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBankTo);
                int nOpe = conf.NOpe1;
                int nroComp = conf.NOpe4;
                var codEsta = _saestaRepository.GetCurrentCodEsta();
                var transferDate = operationDate;

                // The two headers share nOpe and nroComp. Each CRefer is "!" plus the other bank's
                // code. The source header also copies -amount into Monto1 and Monto2.
                List<SBTRANEntity> sbtran = [
                    new SBTRANEntity
                    {
                        CodBanc = codBankTo,
                        CodBene = codBene,
                        Fecha = transferDate,
                        AOD = "+",
                        NOpe = nOpe,
                        NroComp = nroComp,
                        CodEsta = codEsta,
                        CodUsua = codUsua,
                        FechaLib = transferDate,
                        Comentario1 = commentary1,
                        Comentario2 = commentary2,
                        Comentario3 = commentary3,
                        CRefer = $"!{codBankFrom}",
                        CDCD = 2,
                        Descripcion = description,
                        Documento = document,
                        OBCP = "B",
                        FecConc = transferDate,
                        Monto = amount,
                        MtoCr = Math.Abs(amount)
                    },
                    new SBTRANEntity
                    {
                        CodBanc = codBankFrom,
                        CodBene = codBene,
                        Fecha = transferDate,
                        Comentario1 = commentary1,
                        Comentario2 = commentary2,
                        Comentario3 = commentary3,
                        AOD = "-",
                        NOpe = nOpe,
                        NroComp = nroComp,
                        CodEsta = codEsta,
                        CodUsua = codUsua,
                        FechaLib = transferDate,
                        CRefer = $"!{codBankTo}",
                        CDCD = 3,
                        Descripcion = bankFrom.Descripcion,
                        Documento = document,
                        OBCP = "B",
                        FecConc = transferDate,
                        Monto = amount * -1,
                        MtoDb = Math.Abs(amount),
                        Monto1 = amount * -1,
                        Monto2 = amount * -1
                    }
                ];

                List<SBDTRNEntity> sbdtrn = [
                    new() {
                        CodBanc = codBankTo,
                        NOpe = nOpe,
                        NLinea = 0,
                        CodCta = codBankTo,
                        EsCuenta = 0,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 2,
                        EncOpe = 1,
                        Fecha = transferDate,
                        Descripcion = description,
                        Monto = amount * -1,
                        MtoDb = Math.Abs(amount)
                    },
                    new() {
                        CodBanc = codBankTo,
                        NOpe = nOpe,
                        NLinea = 1,
                        CodCta = codBankFrom,
                        EsCuenta = 1,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 2,
                        EncOpe = 0,
                        Fecha = transferDate,
                        Descripcion = bankFrom.Descripcion,
                        Monto = amount,
                        MtoCr = Math.Abs(amount)
                    },
                    new() {
                        CodBanc = codBankFrom,
                        NOpe = nOpe,
                        NLinea = 1,
                        CodCta = codBankTo,
                        EsCuenta = 1,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 3,
                        EncOpe = 0,
                        Fecha = transferDate,
                        Descripcion = bankFrom.Descripcion,
                        Monto = amount * -1,
                        MtoDb = Math.Abs(amount)
                    },
                    new() {
                        CodBanc = codBankFrom,
                        NOpe = nOpe,
                        NLinea = 2,
                        CodCta = codBankFrom,
                        EsCuenta = 0,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = 3,
                        EncOpe = 1,
                        Fecha = transferDate,
                        Descripcion = bankFrom.Descripcion,
                        Monto = amount,
                        MtoCr = Math.Abs(amount)
                    }
                ];

                // Only the destination bank gets an SBDIFE row. It is also the only SBDIFE row in
                // this class that fills Descrip.
                var sbdife = new SBDIFEEntity
                {
                    CodBanc = codBankTo,
                    NOpe = nOpe,
                    NLinea = 0,
                    CodUsua = codUsua,
                    CDCD = 2,
                    Documento = document,
                    DctoPgo = document,
                    TipoPgo = description,
                    DescPgo = description,
                    Descrip = description,
                    Descripcion = description,
                    Fecha = transferDate,
                    FechaLib = transferDate,
                    Monto = amount,
                    FechaC = transferDate,
                    FechaT = transferDate,
                    TipoOpe = 1,
                    MontoE = amount
                };

                // For amount 500, the source loses 500 and the destination gains 500, so the sum
                // of the two balances is unchanged.
                bankFrom.SaldoAct -= amount;
                bankTo.SaldoAct += amount;

                // Both bank rows are marked Modified, and one SaveChangesAsync below writes both
                // balances together with the new rows.
                dbContext.SBBANC.Update(bankFrom);
                dbContext.SBBANC.Update(bankTo);
                dbContext.SBTRAN.AddRange(sbtran);
                dbContext.SBDTRN.AddRange(sbdtrn);
                dbContext.SBDIFE.Add(sbdife);

                // The counter update is issued after the entities are staged but before they are
                // saved. Because raw SQL bypasses the tracker, its position relative to the Add
                // calls does not matter inside the transaction.
                await dbContext.Database.ExecuteSqlRawAsync("UPDATE SBCONF SET NOpe1 += 1, NOpe4 += 1");
                await dbContext.SaveChangesAsync();

                await transaction.CommitAsync();

                return (nOpe, true, string.Empty);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                return (0, false, error.InnerException == null ? error.Message : error.InnerException.Message);
            }
        }

        public async Task<(int Id, bool Success, string Message)> RegisterTransactionManyToOne(
            List<BankOperationDto> accountsFrom, string codBankTo, string codBene, string codUsua,
            string description, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = dbContext.Database.BeginTransaction();

            try
            {
                var codEsta = _saestaRepository.GetCurrentCodEsta();
                // Entries (100, 1), (30, -1) and (20, 1) give 100 - 30 + 20 = 90. An empty list
                // gives 0.
                var totalAmount = accountsFrom.Sum(e => e.Amount * e.AmountSign);
                var conf = await dbContext.SBCONF.FromSqlRaw("SELECT * FROM SBCONF WITH (UPDLOCK)").FirstOrDefaultAsync();
                // If codBankTo has no row, `bankTo` is null and the call throws only at the final
                // balance update. Everything saved before that point is then rolled back.
                var bankTo = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBankTo);
                int nOpe = conf.NOpe1;
                int nroComp = conf.NOpe4;

                // Rows are collected in these lists during the loop and saved in bulk afterwards.
                List<SBTRANEntity> sbtran = [];
                List<SBDTRNEntity> sbdtrn = [];

                // Monto and MontoE carry the signed total, which is 90 in the example above.
                var sbdife = new SBDIFEEntity
                {
                    CodBanc = codBankTo,
                    NOpe = nOpe,
                    NLinea = 0,
                    CodUsua = codUsua,
                    CDCD = 2,
                    Documento = document,
                    DctoPgo = document,
                    Fecha = operationDate,
                    FechaLib = operationDate,
                    FechaC = operationDate,
                    FechaT = operationDate,
                    TipoPgo = description,
                    DescPgo = description,
                    Descripcion = description,
                    Monto = totalAmount,
                    TipoOpe = 1,
                    MontoE = totalAmount
                };

                // CRefer is "@" plus the first entry's CodCta. With an empty list, FirstOrDefault
                // yields null, the dereference throws, and nothing is written.
                sbtran.Add(new SBTRANEntity
                {
                    CodBanc = codBankTo,
                    CodBene = codBene,
                    Fecha = operationDate,
                    Comentario1 = commentary1,
                    Comentario2 = commentary2,
                    Comentario3 = commentary3,
                    AOD = "+",
                    NOpe = nOpe,
                    NroComp = nroComp,
                    CRefer = $"@{accountsFrom.FirstOrDefault()!.CodCta}",
                    CodEsta = codEsta,
                    CodUsua = codUsua,
                    CodSucu = "00000",
                    FechaLib = operationDate,
                    CDCD = 2,
                    Descripcion = description,
                    Documento = document,
                    OBCP = "B",
                    NroPpal = 0,
                    Origen = "",
                    Estado = 0,
                    FecConc = operationDate,
                    Monto = totalAmount,
                    MtoCr = Math.Abs(totalAmount)
                });

                int nLinea = 0;
                // The destination bank's own line holds the negated total in MtoDb. For the
                // example, -90 against entry lines of 100, -30 and 20 sums to zero.
                sbdtrn.Add(new SBDTRNEntity
                {
                    CodBanc = codBankTo,
                    NOpe = nOpe,
                    NLinea = nLinea++,
                    CodCta = codBankTo,
                    EsTransf = 0,
                    EsCuenta = 0,
                    CodUsua = codUsua,
                    CodEsta = codEsta,
                    CDCD = 2,
                    EncOpe = 1,
                    Fecha = operationDate,
                    Descripcion = description,
                    Monto = totalAmount * -1,
                    MtoDb = Math.Abs(totalAmount)
                });

                foreach (var account in accountsFrom)
                {
                    // One line per entry, filed under codBankTo. EsTransf and EsCuenta both copy
                    // IsBank. Monto is the signed amount. When AmountSign is 1 the absolute amount
                    // goes to MtoDb; for any other sign it goes to MtoCr.
                    sbdtrn.Add(new SBDTRNEntity
                    {
                        // cuenta principal bancaria
                        CodBanc = codBankTo,
                        NOpe = nOpe,
                        NLinea = nLinea++,
                        CodCta = account.CodCta,
                        EsTransf = account.IsBank,
                        EsCuenta = account.IsBank,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = nLinea == accountsFrom.Count() ? 3 : 2,
                        EncOpe = 0,
                        Fecha = operationDate,
                        Descripcion = account.DescripCta,
                        Monto = account.Amount * account.AmountSign,
                        MtoDb = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0,
                        MtoCr = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount)
                    });
                    // Only entries flagged as banks get mirror rows under their own code and a
                    // balance change.
                    if (account.IsBank == 1)
                    {
                        // This line is filed under the entry bank and points back at codBankTo
                        // with the opposite sign: 100 with sign 1 gives Monto -100. Its NLinea is
                        // fixed at 1, whatever the entry's position in the list.
                        sbdtrn.Add(new SBDTRNEntity
                        {
                            CodBanc = account.CodCta,
                            NOpe = nOpe,
                            NLinea = 1,
                            CodCta = codBankTo,
                            EsTransf = 1,
                            EsCuenta = 1,
                            CodUsua = codUsua,
                            CodEsta = codEsta,
                            CDCD = account.AmountSign == 1 ? 3 : 2,
                            EncOpe = 0,
                            Fecha = operationDate,
                            Descripcion = account.DescripCta,
                            Monto = account.Amount * -1 * account.AmountSign,
                            MtoDb = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0,
                            MtoCr = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount)
                        });

                        // The entry bank's own line (EncOpe 1, NLinea 2) holds +Amount×AmountSign,
                        // which cancels the line above. Its MtoDb and MtoCr are swapped relative
                        // to that line.
                        sbdtrn.Add(new SBDTRNEntity
                        {
                            CodBanc = account.CodCta,
                            NOpe = nOpe,
                            NLinea = 2,
                            CodCta = account.CodCta,
                            EsTransf = 0,
                            EsCuenta = 0,
                            CodUsua = codUsua,
                            CodEsta = codEsta,
                            CDCD = account.AmountSign == 1 ? 3 : 2,
                            EncOpe = 1,
                            Fecha = operationDate,
                            Descripcion = account.DescripCta,
                            Monto = account.Amount * account.AmountSign,
                            MtoDb = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount),
                            MtoCr = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0
                        });

                        // This is the entry bank's header. With sign 1 it is AOD "-" and CDCD 3,
                        // and 100 gives Monto -100 and MtoDb 100; other signs give "+" and CDCD 2.
                        // CRefer and Origen are both "^" plus codBankTo, and it shares nOpe and
                        // nroComp with the destination header.
                        sbtran.Add(new SBTRANEntity
                        {
                            CodBanc = account.CodCta,
                            Fecha = operationDate,
                            CodBene = codBene,
                            AOD = account.AmountSign == 1 ? "-" : "+",
                            Comentario1 = commentary1,
                            Comentario2 = commentary2,
                            Comentario3 = commentary3,
                            NOpe = nOpe,
                            NroComp = nroComp,
                            CRefer = $"^{codBankTo}",
                            CodEsta = codEsta,
                            CodUsua = codUsua,
                            CodSucu = "00000",
                            FechaLib = operationDate,
                            CDCD = account.AmountSign == 1 ? 3 : 2,
                            Descripcion = account.DescripCta,
                            Documento = document,
                            OBCP = "B",
                            NroPpal = 0,
                            Origen = $"^{codBankTo}",
                            Estado = 0,
                            FecConc = operationDate,
                            Monto = account.Amount * -1 * account.AmountSign,
                            MtoDb = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0,
                            MtoCr = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount),
                            Monto1 = account.Amount * -1 * account.AmountSign,
                            Monto2 = account.Amount * -1 * account.AmountSign
                        });

                        // The entry bank's row is read by its CodCta. If it is missing, `bankFrom`
                        // is null, the next line throws, and the call rolls back.
                        var bankFrom = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == account.CodCta);
                        // The change is -Amount×AmountSign. For example, 100 with sign 1 lowers
                        // the balance by 100, while 30 with sign -1 raises it by 30.
                        bankFrom.SaldoAct += account.Amount * -1 * account.AmountSign;
                        dbContext.SBBANC.Update(bankFrom);
                    }
                }

                dbContext.SBTRAN.AddRange(sbtran);
                // Besides the SBTRAN rows, this save also writes the entry banks' balances that
                // the loop already marked as Modified.
                await dbContext.SaveChangesAsync();
                dbContext.SBDTRN.AddRange(sbdtrn);
                await dbContext.SaveChangesAsync();
                dbContext.SBDIFE.Add(sbdife);
                await dbContext.SaveChangesAsync();
                // Advances NOpe1 and NOpe4 immediately, within the open transaction.
                await dbContext.Database.ExecuteSqlRawAsync("UPDATE SBCONF SET NOpe1 += 1, NOpe4 += 1");
                // The raw update bypasses the tracker, so this call finds no pending changes from
                // it.
                await dbContext.SaveChangesAsync();
                // The destination's SaldoAct rises by the signed total, which is 90 in the
                // example. It is saved last, after all rows and counters.
                bankTo.SaldoAct += totalAmount;
                dbContext.SBBANC.Update(bankTo);
                await dbContext.SaveChangesAsync();

                // The staged saves above commit or roll back together here.
                await transaction.CommitAsync();

                return (nOpe, true, string.Empty);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                return (0, false, error.InnerException == null ? error.Message : error.InnerException.Message);
            }
        }

        /// <summary>
        /// Pays several entries out of codBankFrom as one operation. It uses CDCD 3 on the paying
        /// side, the NOpe5 voucher counter, and CRefer "@" with no code. Bank entries get the same
        /// mirror header, lines and balance change as in the many-to-one method, referenced with
        /// "^" plus codBankFrom.
        /// </summary>
        public async Task<(int Id, bool Success, string Message)> RegisterTransactionOneToMany(
            List<BankOperationDto> accountsTo, string codBankFrom, string codBene, string codUsua,
            string description, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3)
        {
            using var scope = _scope.BeginLifetimeScope();
            using var dbContext = scope.Resolve<ApplicationDbContext>();
            using var transaction = dbContext.Database.BeginTransaction();

            try
            {
                var codEsta = _saestaRepository.GetCurrentCodEsta();
                // The signed sum is computed as in the many-to-one method: entries (200, 1) and
                // (50, 1) give 250.
                var totalAmount = accountsTo.Sum(e => e.Amount * e.AmountSign);
                var conf = await dbContext.SBCONF.FromSqlRaw("SELECT * FROM SBCONF WITH (UPDLOCK)").FirstOrDefaultAsync();
                // The row for codBankFrom, the single bank this batch pays out of. Its balance is
                // changed by totalAmount once all the per-entry work is done.
                var bankFrom = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == codBankFrom);
                int nOpe = conf.NOpe1;
                // NOpe5 is the outgoing voucher counter, and it is incremented together with NOpe1
                // near the end.
                int nroComp = conf.NOpe5;

                List<SBTRANEntity> sbtran = [];
                List<SBDTRNEntity> sbdtrn = [];

                // Monto and MontoE are the negated total, so -250 in the example.
                var sbdife = new SBDIFEEntity
                {
                    CodBanc = codBankFrom,
                    NOpe = nOpe,
                    NLinea = 0,
                    CodUsua = codUsua,
                    CDCD = 3,
                    Documento = document,
                    DctoPgo = document,
                    Fecha = operationDate,
                    FechaLib = operationDate,
                    FechaC = operationDate,
                    FechaT = operationDate,
                    TipoPgo = description,
                    DescPgo = description,
                    Descripcion = description,
                    Monto = totalAmount * -1,
                    TipoOpe = 1,
                    MontoE = totalAmount * -1
                };

                // The header uses AOD "-" and CDCD 3. Monto is the total as computed (not negated)
                // and MtoDb is its absolute value. An empty list is not dereferenced here, so that
                // case proceeds with a total of 0.
                sbtran.Add(new SBTRANEntity
                {
                    CodBanc = codBankFrom,
                    CodBene = codBene,
                    Fecha = operationDate,
                    Comentario1 = commentary1,
                    Comentario2 = commentary2,
                    Comentario3 = commentary3,
                    AOD = "-",
                    NOpe = nOpe,
                    NroComp = nroComp,
                    CRefer = "@",
                    CodEsta = codEsta,
                    CodUsua = codUsua,
                    CodSucu = "00000",
                    FechaLib = operationDate,
                    CDCD = 3,
                    Descripcion = description,
                    Documento = document,
                    OBCP = "B",
                    NroPpal = 0,
                    Origen = "",
                    Estado = 0,
                    FecConc = operationDate,
                    Monto = totalAmount,
                    MtoDb = Math.Abs(totalAmount)
                });

                int nLinea = 0;
                // Line 0 is the paying bank's own line, and it carries the negated total with EncOpe
                // 1, so it cancels the entry lines that follow.
                sbdtrn.Add(new SBDTRNEntity
                {
                    CodBanc = codBankFrom,
                    NOpe = nOpe,
                    NLinea = nLinea++,
                    CodCta = codBankFrom,
                    EsTransf = 0,
                    EsCuenta = 0,
                    CodUsua = codUsua,
                    CodEsta = codEsta,
                    CDCD = 3,
                    EncOpe = 1,
                    Fecha = operationDate,
                    Descripcion = description,
                    Monto = totalAmount * -1,
                    MtoCr = Math.Abs(totalAmount)
                });

                foreach (var account in accountsTo)
                {
                    sbdtrn.Add(new SBDTRNEntity
                    {
                        // cuenta principal bancaria
                        CodBanc = codBankFrom,
                        NOpe = nOpe,
                        NLinea = nLinea++,
                        CodCta = account.CodCta,
                        EsTransf = account.IsBank,
                        EsCuenta = account.IsBank,
                        CodUsua = codUsua,
                        CodEsta = codEsta,
                        CDCD = nLinea == 1 ? 3 : 2,
                        EncOpe = 0,
                        Fecha = operationDate,
                        Descripcion = account.DescripCta,
                        Monto = account.Amount * account.AmountSign,
                        MtoDb = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount),
                        MtoCr = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0
                    });
                    // Only entries with IsBank 1 get their own rows and a balance change.
                    if (account.IsBank == 1)
                    {
                        // The line under the entry bank points at codBankFrom with
                        // -Amount×AmountSign, with NLinea fixed at 1.
                        sbdtrn.Add(new SBDTRNEntity
                        {
                            CodBanc = account.CodCta,
                            NOpe = nOpe,
                            NLinea = 1,
                            CodCta = codBankFrom,
                            EsTransf = 1,
                            EsCuenta = 1,
                            CodUsua = codUsua,
                            CodEsta = codEsta,
                            CDCD = account.AmountSign == 1 ? 3 : 2,
                            EncOpe = 0,
                            Fecha = operationDate,
                            Descripcion = account.DescripCta,
                            Monto = account.Amount * -1 * account.AmountSign,
                            MtoDb = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0,
                            MtoCr = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount)
                        });

                        // The entry bank's own line holds +Amount×AmountSign, so its two lines sum
                        // to zero.
                        sbdtrn.Add(new SBDTRNEntity
                        {
                            CodBanc = account.CodCta,
                            NOpe = nOpe,
                            NLinea = 2,
                            CodCta = account.CodCta,
                            EsTransf = 0,
                            EsCuenta = 0,
                            CodUsua = codUsua,
                            CodEsta = codEsta,
                            CDCD = account.AmountSign == 1 ? 3 : 2,
                            EncOpe = 1,
                            Fecha = operationDate,
                            Descripcion = account.DescripCta,
                            Monto = account.Amount * account.AmountSign,
                            MtoDb = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount),
                            MtoCr = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0
                        });

                        // For sign 1 the header is "-" with CDCD 3, and 200 gives Monto -200 and
                        // MtoDb 200. Monto1 and Monto2 repeat that value, and CRefer and Origen
                        // are "^" plus codBankFrom.
                        sbtran.Add(new SBTRANEntity
                        {
                            CodBanc = account.CodCta,
                            CodBene = codBene,
                            Comentario1 = commentary1,
                            Comentario2 = commentary2,
                            Comentario3 = commentary3,
                            Fecha = operationDate,
                            AOD = account.AmountSign == 1 ? "-" : "+",
                            NOpe = nOpe,
                            NroComp = nroComp,
                            CRefer = $"^{codBankFrom}",
                            CodEsta = codEsta,
                            CodUsua = codUsua,
                            CodSucu = "00000",
                            FechaLib = operationDate,
                            CDCD = account.AmountSign == 1 ? 3 : 2,
                            Descripcion = account.DescripCta,
                            Documento = document,
                            OBCP = "B",
                            NroPpal = 0,
                            Origen = $"^{codBankFrom}",
                            Estado = 0,
                            FecConc = operationDate,
                            Monto = account.Amount * -1 * account.AmountSign,
                            MtoDb = account.AmountSign == 1 ? Math.Abs(account.Amount) : 0,
                            MtoCr = account.AmountSign == 1 ? 0 : Math.Abs(account.Amount),
                            Monto1 = account.Amount * -1 * account.AmountSign,
                            Monto2 = account.Amount * -1 * account.AmountSign
                        });

                        // A missing entry bank leaves `bankTo` null, the next line throws, and the
                        // call rolls back.
                        var bankTo = await dbContext.SBBANC.FirstOrDefaultAsync(e => e.CodBanc == account.CodCta);
                        // Using the example, the entry bank with 200 and sign 1 changes by -200.
                        bankTo.SaldoAct += account.Amount * -1 * account.AmountSign;
                        dbContext.SBBANC.Update(bankTo);
                    }
                }

                dbContext.SBTRAN.AddRange(sbtran);
                // This save also writes any entry-bank balances the loop marked as Modified.
                await dbContext.SaveChangesAsync();
                dbContext.SBDTRN.AddRange(sbdtrn);
                await dbContext.SaveChangesAsync();
                dbContext.SBDIFE.Add(sbdife);
                await dbContext.SaveChangesAsync();
                // NOpe1 and NOpe5 advance here. The paying bank's balance is saved last.
                await dbContext.Database.ExecuteSqlRawAsync("UPDATE SBCONF SET NOpe1 += 1, NOpe5 += 1");
                // Adds the signed total as computed: +250 for the example entries.
                bankFrom.SaldoAct += totalAmount;
                dbContext.SBBANC.Update(bankFrom);
                await dbContext.SaveChangesAsync();

                await transaction.CommitAsync();

                // Returns the NOpe1 value read under the lock, before the increment.
                return (nOpe, true, string.Empty);
            }
            catch (Exception error)
            {
                await transaction.RollbackAsync();
                // Error handling matches the other methods: the returned Id is 0 and Success is
                // false.
                return (0, false, error.InnerException == null ? error.Message : error.InnerException.Message);
            }
        }
    }
}
