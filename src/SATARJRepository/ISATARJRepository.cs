using Entities.SAINTEntities;

namespace Repository.SATARJRepository
{
    /// <summary>
    /// Payment instruments.
    /// </summary>
    public interface ISATARJRepository
    {
        /// <summary>
        /// type is optional. Null does not filter by type.
        /// </summary>
        Task<(ICollection<SATARJEntity>, bool, string)> SearchPaymentInstrumentsByFilter(string filter, int skip, int? type);
        /// <summary>
        /// Looks up one instrument by its code.
        /// </summary>
        Task<(SATARJEntity, bool, string)> SearchPaymentInstrumentByCodTarj(string codTarj);
    }
}
