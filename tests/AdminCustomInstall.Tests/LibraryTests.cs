/*
 * Tests for the shared class library: password and random-value generation, and how the database
 * wrapper builds its connection string.
 */
using System.Data.SqlClient;
using System.Linq;
using SurePassClassLib.Crypto;
using SurePassClassLib.Database;
using Xunit;

namespace AdminCustomInstall.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void StrongPasswordsHaveTheLengthAndSymbolsOnlyWhenAsked()
        {
            // Twenty 30-character passwords give 600 characters, enough for at least one symbol to
            // appear when symbols are requested.
            string plain = string.Concat(Enumerable.Range(0, 20).Select(_ => SurePassClassLib.Util.GenerateStrongPassword(30, false)));
            string withSymbols = string.Concat(Enumerable.Range(0, 20).Select(_ => SurePassClassLib.Util.GenerateStrongPassword(30, true)));

            Assert.Equal(600, plain.Length);
            Assert.True(plain.All(char.IsLetterOrDigit));
            Assert.Contains(withSymbols, c => !char.IsLetterOrDigit(c));
        }

        [Fact]
        public void RandomValuesAreTwoHexCharactersAByte()
        {
            // Each byte becomes two lowercase hex digits, so 32 bytes give 64 digits.
            Assert.Matches("^[0-9a-f]{64}$", RandomNumbers.GenRandomValue(32));
            Assert.NotEqual(RandomNumbers.GenRandomValue(16), RandomNumbers.GenRandomValue(16));
        }

        [Fact]
        public void ConnectUsesTheSqlLoginOrIntegratedSecurity()
        {
            var sqlLogin = new Connection();
            // A last argument of 0 selects a SQL login, and 1 selects integrated security.
            sqlLogin.Connect(@"(local)\SQLEXPRESS", "master", "sa", "pw", 0);
            var integrated = new Connection();
            integrated.Connect("(local)", "master", "sa", "pw", 1);

            var sql = new SqlConnectionStringBuilder(sqlLogin.SqlConnection.ConnectionString);
            Assert.Equal((@"(local)\SQLEXPRESS", "master", "sa", "pw", false), (sql.DataSource, sql.InitialCatalog, sql.UserID, sql.Password, sql.IntegratedSecurity));
            var windows = new SqlConnectionStringBuilder(integrated.SqlConnection.ConnectionString);
            // With integrated security, the user ID is left out even though "sa" was passed.
            Assert.Equal(("", true), (windows.UserID, windows.IntegratedSecurity));
        }
    }
}
