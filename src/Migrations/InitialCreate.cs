/*
 * Defines the initial database schema, using Entity Framework Core migrations for SQL Server. Up
 * creates seven tables, each keyed by an identity int column. Two foreign-key chains link them:
 * RPDispatchSerials rows point to RPDispatchItems, and RPDispatchItems rows point to RPDispatch.
 * Each foreign-key column also gets an index. Down drops the tables in an order that removes
 * referencing tables before the tables they reference, so the schema can be rolled back without
 * constraint errors.
 */
using System;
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
            // The identity annotation "1, 1" means SQL Server gives the first inserted row ID 1
            // and adds 1 for each later row, so callers never supply ID. The two smallint flags
            // are non-nullable, so every insert must give them a value. CodCta is nvarchar(max)
            // and nullable.
            migrationBuilder.CreateTable(
                name: "CXCConfigurator",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RegisterInBank = table.Column<short>(type: "smallint", nullable: false),
                    CodCta = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TakeAccountInTransaction = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CXCConfigurator", x => x.ID);
                });

            // This table has the same columns and types as CXCConfigurator, so any change to one
            // shape must be repeated here by hand.
            migrationBuilder.CreateTable(
                name: "CXPConfigurator",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    RegisterInBank = table.Column<short>(type: "smallint", nullable: false),
                    CodCta = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TakeAccountInTransaction = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CXPConfigurator", x => x.ID);
                });

            // Both Name and Report are nullable nvarchar(max). SQL Server cannot use nvarchar(max)
            // as an index key, so looking up by Name would need a column type change first.
            migrationBuilder.CreateTable(
                name: "Reports",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Name = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Report = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Reports", x => x.ID);
                });

            // This is the parent table for the dispatch chain. FechaE is a non-nullable datetime2,
            // so every row needs a date. State is a non-nullable smallint.
            migrationBuilder.CreateTable(
                name: "RPDispatch",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NumeroD = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    FechaE = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CodClie = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DescripClie = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    State = table.Column<short>(type: "smallint", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RPDispatch", x => x.ID);
                });

            // This table has no foreign key. It stores its own copies of the item and customer
            // columns, plus Serial, Date and two user or station codes. Its rows therefore stand
            // apart from RPDispatch and RPDispatchItems, and dropping those tables does not touch
            // it.
            migrationBuilder.CreateTable(
                name: "RPDispatchHistory",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    NumeroD = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CodClie = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DescripClie = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CodItem = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CodUbic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Descrip1 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Descrip2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Descrip3 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Marca = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Refere = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NroLote = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Serial = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExDecimal = table.Column<short>(type: "smallint", nullable: false),
                    Dispatched = table.Column<decimal>(type: "decimal(28,4)", precision: 28, scale: 4, nullable: false),
                    Date = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CodUsua = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CodEsta = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RPDispatchHistory", x => x.ID);
                });

            // Invoiced and Dispatched use decimal(28,4), which allows up to 24 digits before the
            // point and 4 after. For example, 12.5 is stored as 12.5000.
            migrationBuilder.CreateTable(
                name: "RPDispatchItems",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CodItem = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CodUbic = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Descrip1 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Descrip2 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Descrip3 = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Marca = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Refere = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    NroLote = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ExDecimal = table.Column<short>(type: "smallint", nullable: false),
                    Invoiced = table.Column<decimal>(type: "decimal(28,4)", precision: 28, scale: 4, nullable: false),
                    Dispatched = table.Column<decimal>(type: "decimal(28,4)", precision: 28, scale: 4, nullable: false),
                    DispatchID = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RPDispatchItems", x => x.ID);
                    // DispatchID is nullable, so an item row may exist without a parent dispatch.
                    // When it is set, the value must match an existing RPDispatch.ID. No onDelete
                    // is given here, so deletes follow the migration builder's default referential
                    // action.
                    table.ForeignKey(
                        name: "FK_RPDispatchItems_RPDispatch_DispatchID",
                        column: x => x.DispatchID,
                        principalTable: "RPDispatch",
                        principalColumn: "ID");
                });

            // Here Dispatched is a smallint, not the decimal used in RPDispatchItems and
            // RPDispatchHistory. Code that maps or copies between these tables must convert the
            // type.
            migrationBuilder.CreateTable(
                name: "RPDispatchSerials",
                columns: table => new
                {
                    ID = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    Serial = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Dispatched = table.Column<short>(type: "smallint", nullable: false),
                    DispatchItemID = table.Column<int>(type: "int", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RPDispatchSerials", x => x.ID);
                    // This foreign key must be created after RPDispatchItems exists, which is why
                    // this table comes later in Up. Like DispatchID, DispatchItemID is nullable.
                    table.ForeignKey(
                        name: "FK_RPDispatchSerials_RPDispatchItems_DispatchItemID",
                        column: x => x.DispatchItemID,
                        principalTable: "RPDispatchItems",
                        principalColumn: "ID");
                });

            // Indexing the foreign-key column lets SQL Server find all item rows for one dispatch
            // without scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_RPDispatchItems_DispatchID",
                table: "RPDispatchItems",
                column: "DispatchID");

            // This index serves the same purpose one level down, finding all serial rows for one
            // dispatch item.
            migrationBuilder.CreateIndex(
                name: "IX_RPDispatchSerials_DispatchItemID",
                table: "RPDispatchSerials",
                column: "DispatchItemID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The first four drops touch tables that no foreign key references, so their relative
            // order does not matter.
            migrationBuilder.DropTable(
                name: "CXCConfigurator");

            migrationBuilder.DropTable(
                name: "CXPConfigurator");

            migrationBuilder.DropTable(
                name: "Reports");

            migrationBuilder.DropTable(
                name: "RPDispatchHistory");

            // RPDispatchSerials references RPDispatchItems, so it must be dropped first. SQL
            // Server refuses to drop a table that a foreign key still references.
            migrationBuilder.DropTable(
                name: "RPDispatchSerials");

            // RPDispatchItems is dropped only after RPDispatchSerials is gone. It must go before
            // RPDispatch, because its own foreign key points there.
            migrationBuilder.DropTable(
                name: "RPDispatchItems");

            // RPDispatch is dropped last because, by this point, no remaining constraint
            // references it.
            migrationBuilder.DropTable(
                name: "RPDispatch");
        }
    }
}
