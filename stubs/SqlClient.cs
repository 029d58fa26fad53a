// Stand-in for SQL Server, which does not run here: the System.Data.SqlClient classes that src/ calls,
// handing the work on to SQLite through Microsoft.Data.Sqlite. Connection string "Data Source=<file>".
using Microsoft.Data.Sqlite;

namespace System.Data.SqlClient
{
    public class SqlConnection : SqliteConnection
    {
        public SqlConnection(string connectionString) : base(connectionString)
        {
        }
    }

    /// <summary>
    /// "@Id" in the text binds the parameter named Id.
    /// </summary>
    public class SqlCommand : SqliteCommand
    {
    }

    public class SqlParameter : SqliteParameter
    {
        public SqlParameter(string parameterName, object value) : base(parameterName, value)
        {
        }
    }
}
