namespace Entities.APPDtos
{
    public class SearchWarehouseDto
    {
        public decimal TotalExistence { get; set; }
    }
}
