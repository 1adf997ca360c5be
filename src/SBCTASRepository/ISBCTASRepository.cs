using Entities.SAINTEntities;

namespace Repository.SBCTASRepository
{
    /// <summary>
    /// Bank accounts.
    /// </summary>
    public interface ISBCTASRepository
    {
        Task<(ICollection<SBCTASEntity>, bool, string)> SearchBankAccountsByFilter(string filter, int skip, int? type);
        /// <summary>
        /// isBank is optional, and narrows the lookup to bank accounts.
        /// </summary>
        Task<(SBCTASEntity, bool, string)> SearchBankAccountByCodCta(string codCta, short? isBank);
    }
}
