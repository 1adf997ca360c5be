using Entities.SAINTEntities;

namespace Repository.SBBANCRepository
{
    /// <summary>
    /// Banks.
    /// </summary>
    public interface ISBBANCRepository
    {
        /// <summary>
        /// Looks up one bank by its code.
        /// </summary>
        Task<(SBBANCEntity, bool, string)> GetByCodBanc(string codBanc);
    }
}
