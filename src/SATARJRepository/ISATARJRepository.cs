/*
 * Contract for payment instruments: filtered paged search and lookup by codTarj.
 */
using Entities.SAINTEntities;

namespace Repository.SATARJRepository
{
    public interface ISATARJRepository
    {
        /// <summary>
        /// A null type leaves the search unfiltered by type.
        /// </summary>
        Task<(ICollection<SATARJEntity> satarjCollection, bool success, string message)> SearchPaymentInstrumentsByFilter(string filter, int skip, int? type);
        Task<(SATARJEntity entity, bool success, string message)> SearchPaymentInstrumentByCodTarj(string codTarj);
    }
}
