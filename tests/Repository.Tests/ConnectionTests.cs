using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Repository.DBContextFolder;

namespace Repository.Tests
{
    /// <summary>
    /// Connecting through Application.cfg: the file is made with openssl as the README says.
    /// The tests that write the file share its one path, so they run one after the other.
    /// </summary>
    [Collection(ConfigFileCollection)]
    public class ConnectionTests
    {
        public const string ConfigFileCollection = "Application.cfg";

        private static readonly string ConfigFile = Path.Combine(
            Directory.GetParent(Path.GetDirectoryName(AppContext.BaseDirectory)!)!.FullName, "Application.cfg");

        /// <summary>
        /// Writes Application.cfg with the README's openssl command.
        /// </summary>
        public static void WriteConfig(string connectionString)
        {
            var openssl = new ProcessStartInfo("openssl",
                "enc -aes-256-cbc -base64 -A -K b95189ae67130cda6ad9863fd71c99105ffc553cd14e4bb26d14e8c75bb7f8e6 -iv 1203ae94dafb6b8f3ba753f1c3a7091b")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(openssl)!;
            process.StandardInput.Write(connectionString);
            process.StandardInput.Close();
            File.WriteAllText(ConfigFile, process.StandardOutput.ReadToEnd());
            process.WaitForExit();
        }

        [Fact]
        public void ConnectsWithTheDecryptedConnectionString_AndThrowsWithoutTheFile()
        {
            const string connection = "Data Source=localhost;Initial Catalog=Empresa;User ID=sa;Password=Clave.123;Trust Server Certificate=True";
            WriteConfig(connection);
            using (var context = new ApplicationDbContext())
            {
                // EF Core only adds its Application Name after the text of the file.
                Assert.StartsWith(connection + ";", context.Database.GetConnectionString());
            }

            File.Delete(ConfigFile);
            using (var context = new ApplicationDbContext())
            {
                Assert.Throws<FileNotFoundException>(() => context.Database.GetConnectionString());
            }
        }
    }
}
