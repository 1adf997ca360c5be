/*
 * Contract for services: paged active list and lookup by code or description.
 */
using Entities.SAINTEntities;
using System.Collections.ObjectModel;

namespace Repository.SASERVRepository
{
    public interface ISASERVRepository
    {
        /// <summary>
        /// Returns an ObservableCollection and the count for paging.
        /// </summary>
        Task<(ObservableCollection<SASERVEntity> sasservCol, int count)> GetAllActiveServices(int skip, string filter);

        ICollection<SASERVEntity> FindByCodServ(string codServ);

        ICollection<SASERVEntity> FindByDescrip(string descrip);
    }
}
