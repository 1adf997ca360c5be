using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Repository.DBContextFolder;

#nullable disable

namespace Repository.Migrations
{
    partial class ApplicationDbContextModelSnapshot : ModelSnapshot
    {
    }
}
