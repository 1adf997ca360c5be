/*
 * Contract for client records: paged filtered search, lookup, add, update, delete and history.
 */
using Entities.APPDtos;
using Entities.SAINTEntities;

namespace Repository.SACLIERepository
{
    public interface ISACLIERepository
    {
        /// <summary>
        /// The int is a total count for paging with skip and take; onlyWithBalance narrows the
        /// search.
        /// </summary>
        Task<(ICollection<SACLIEEntity>, int, bool, string)> GetAllClientsWithFilterAsync(string filter, bool onlyWithBalance, int skip, int take);
        Task<(SACLIEEntity, bool, string)> GetClientByCodClieAsync(string codclie);
        Task<(bool, string)> UpdateClientAsync(SACLIEEntity client);
        Task<(bool, string)> DeleteClientAsync(string codclie);
        Task<(bool, string)> AddClientAsync(SACLIEEntity client);
        /// <summary>
        /// Synchronous, with no success flag.
        /// </summary>
        ICollection<ClientHistoryDto> GetClientHistory(string codclie);
    }
}
