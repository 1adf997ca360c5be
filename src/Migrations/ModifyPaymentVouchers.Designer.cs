using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Repository.DBContextFolder;

#nullable disable

namespace Repository.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260305100000_ModifyPaymentVouchers")]
    public partial class ModifyPaymentVouchers : Migration
    {
    }
}
