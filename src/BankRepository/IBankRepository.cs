/*
 * Contract for moving money between banks and accounts. It covers single bank-to-bank,
 * bank-to-account and account-to-bank transfers, and batch forms that join many sources into one
 * bank or split one bank into many destinations.
 */
using Entities.AppDtos;

namespace Repository.BankRepository
{
    /// <summary>
    /// Bank movements. Each method returns a reference number, a success flag and a message instead
    /// of throwing.
    /// </summary>
    public interface IBankRepository
    {
        /// <summary>
        /// Moves one amount from codBankFrom to codBankTo, with a document, a date and three
        /// commentary fields.
        /// </summary>
        Task<(int Id, bool Success, string Message)> TransferFromBankToBank(string codBankFrom, string codBankTo, string codBene, string codUsua, string description, decimal amount, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3);
        /// <summary>
        /// Takes a beneficiary text where the other methods take a description.
        /// </summary>
        Task<(int Id, bool Success, string Message)> TransferFromBankToAccount(string codAccount, string codBank, string codBene, string codUsua, string beneficiary, decimal amount, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3);
        Task<(int Id, bool Success, string Message)> TransferFromAccountToBank(string codAccount, string codBank, string codBene, string codUsua, string description, decimal amount, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3);
        /// <summary>
        /// There is no amount parameter here; each source's amount is carried by its
        /// BankOperationDto entry in the list.
        /// </summary>
        Task<(int Id, bool Success, string Message)> RegisterTransactionManyToOne(List<BankOperationDto> accountsFrom, string codBankTo, string codBene, string codUsua, string description, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3);
        /// <summary>
        /// The mirror of RegisterTransactionManyToOne: one bank pays out to each entry in
        /// accountsTo.
        /// </summary>
        Task<(int Id, bool Success, string Message)> RegisterTransactionOneToMany(List<BankOperationDto> accountsTo, string codBankFrom, string codBene, string codUsua, string description, string document, DateTime operationDate, string commentary1, string commentary2, string commentary3);
    }
}
