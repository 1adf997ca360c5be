using System.ComponentModel.DataAnnotations.Schema;

namespace Entities.APPDtos
{
    /// <summary>
    /// Filled by SqlQueryRaw in SAEXISRepository.GetAllWarehousesInformationByCodProdAndBranchID:
    /// the mapped properties are the query's columns.
    /// </summary>
    public class SearchWarehouseDto
    {
        public string CodProd { get; set; } = string.Empty;
        public string CodUbic { get; set; } = string.Empty;
        public string? Descrip { get; set; }
        public decimal Existen { get; set; }
        public decimal CantCom { get; set; }
        /// <summary>
        /// Available stock, on-hand minus committed, as elsewhere in SAEXISRepository.
        /// </summary>
        [NotMapped]
        public decimal TotalExistence => Existen - CantCom;
    }
}
