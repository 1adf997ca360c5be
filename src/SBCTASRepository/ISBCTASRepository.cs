/*
 * Contract for bank accounts: filtered paged search and lookup by codCta.
 */
using Entities.SAINTEntities;

namespace Repository.SBCTASRepository
{
    public interface ISBCTASRepository
    {
        Task<(ICollection<SBCTASEntity> sbctasCollection, bool success, string message)> SearchBankAccountsByFilter(string filter, int skip, int? type);
        /// <summary>
        /// A nullable isBank narrows the lookup when it is given.
        /// </summary>
        Task<(SBCTASEntity entity, bool success, string message)> SearchBankAccountByCodCta(string codCta, short? isBank);
    }
}
