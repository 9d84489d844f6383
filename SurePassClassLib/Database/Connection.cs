using System.Data;
using System.Data.SqlClient;

namespace SurePassClassLib.Database
{
    /// <summary>
    /// A SQL Server connection. Auth type 0 logs in with the SQL user and password, 1 with the
    /// integrated Windows security of the running account.
    /// </summary>
    public class Connection
    {
        public SqlConnection SqlConnection { get; private set; }

        public void Connect(string server, string database, string username, string password, int authType)
        {
            var builder = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database };
            if (authType == 0)
            {
                builder.UserID = username;
                builder.Password = password;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            SqlConnection = new SqlConnection(builder.ConnectionString);
        }

        public void OpenConnection()
        {
            if (SqlConnection.State != ConnectionState.Open)
                SqlConnection.Open();
        }

        public void CloseConnection()
        {
            SqlConnection.Close();
        }
    }
}
