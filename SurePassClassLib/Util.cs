using System.Data.SqlClient;
using System.Security.Cryptography;
using SurePassClassLib.Database;

namespace SurePassClassLib
{
    public class Util
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        private const string Symbols = "!#$%&*+-=?@^_~";

        /// <summary>
        /// A cryptographically random string of the given length. Symbols appear only when
        /// useSymbols is true, so names and passwords that must stay plain ask for none.
        /// </summary>
        public static string GenerateStrongPassword(int length, bool useSymbols)
        {
            string alphabet = useSymbols ? Letters + Symbols : Letters;
            byte[] random = new byte[length * 4];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(random);

            char[] password = new char[length];
            for (int i = 0; i < length; i++)
                password[i] = alphabet[(int)(System.BitConverter.ToUInt32(random, i * 4) % (uint)alphabet.Length)];
            return new string(password);
        }

        /// <summary>
        /// Runs the query on the open connection; true when it returned a value.
        /// </summary>
        public static bool ExecSqlScaler(Connection conn, string sql, int timeoutSeconds)
        {
            using (var command = new SqlCommand(sql, conn.SqlConnection) { CommandTimeout = timeoutSeconds })
            {
                object value = command.ExecuteScalar();
                return value != null && value != System.DBNull.Value;
            }
        }

        public static void ExecSql(Connection conn, string sql, int timeoutSeconds)
        {
            using (var command = new SqlCommand(sql, conn.SqlConnection) { CommandTimeout = timeoutSeconds })
                command.ExecuteNonQuery();
        }
    }
}
