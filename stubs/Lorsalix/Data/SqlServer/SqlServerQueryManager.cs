// Stand-in for the maker's application library (Lorsalix.App): runs statements and scripts on a SQL Server
// database through SqlClient.
namespace Lorsalix.App.Data.SqlServer
{
    using System.Data.SqlClient;
    using System.Text;
    using System.Text.RegularExpressions;

    public class SqlServerQueryManager
    {
        /// <summary>Runs one statement with its parameters.</summary>
        public void ExecuteNonQuery(SqlServerConnectionInfo connectionInfo, string sql, params SqlParameter[] parameters)
        {
            using (var connection = new SqlConnection(connectionInfo.GetConnectionString()))
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a script batch by batch (batches end at lines holding only GO), stopping at the first error.</summary>
        public void ExecuteScript(SqlServerConnectionInfo connectionInfo, string script)
        {
            using (var connection = new SqlConnection(connectionInfo.GetConnectionString()))
            {
                connection.Open();
                var batch = new StringBuilder();
                foreach (string line in (script + "\nGO").Replace("\r\n", "\n").Split('\n'))
                {
                    if (!Regex.IsMatch(line, @"^\s*GO\s*$", RegexOptions.IgnoreCase))
                    {
                        batch.AppendLine(line);
                        continue;
                    }
                    if (batch.ToString().Trim().Length > 0)
                    {
                        using (var command = new SqlCommand(batch.ToString(), connection))
                        {
                            command.ExecuteNonQuery();
                        }
                    }
                    batch.Clear();
                }
            }
        }
    }
}
