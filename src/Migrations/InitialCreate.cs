using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Repository.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CXCConfigurator");

            migrationBuilder.DropTable(
                name: "CXPConfigurator");

            migrationBuilder.DropTable(
                name: "Reports");

            migrationBuilder.DropTable(
                name: "RPDispatchHistory");

            migrationBuilder.DropTable(
                name: "RPDispatchSerials");

            migrationBuilder.DropTable(
                name: "RPDispatchItems");

            // RPDispatch is dropped last, after the other RPDispatch tables. If any of them holds
            // a foreign key to it, SQL Server rejects dropping it earlier, so keep this order.
            migrationBuilder.DropTable(
                name: "RPDispatch");
        }
    }
}
