// Stand-in for the maker's application library (Lorsalix.App): the settings of a connection to a SQL Server database.
namespace Lorsalix.App.Data.SqlServer
{
    using System.Data.SqlClient;

    public class SqlServerConnectionInfo
    {
        public string ServerName { get; set; }

        /// <summary>Empty: the login's default database.</summary>
        public string DatabaseName { get; set; }

        /// <summary>Windows authentication; UserName and Password are used only without it.</summary>
        public bool IsIntegratedSecurity { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string GetConnectionString()
        {
            var builder = new SqlConnectionStringBuilder { DataSource = ServerName ?? string.Empty };
            if (!string.IsNullOrEmpty(DatabaseName))
            {
                builder.InitialCatalog = DatabaseName;
            }
            builder.IntegratedSecurity = IsIntegratedSecurity;
            if (!IsIntegratedSecurity)
            {
                builder.UserID = UserName ?? string.Empty;
                builder.Password = Password ?? string.Empty;
            }
            return builder.ConnectionString;
        }
    }
}
