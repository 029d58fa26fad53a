// Stand-in for Access's OLE DB provider, which runs on Windows only: the System.Data.OleDb classes that
// src/ calls, handing the work on to SQLite through Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>
    /// Takes an Access connection string ("Provider=...;Data Source=...") and drops its Provider.
    /// </summary>
    public class OleDbConnection : SqliteConnection
    {
        public OleDbConnection(string connectionString) : base(WithoutProvider(connectionString))
        {
        }

        private static string WithoutProvider(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            builder.Remove("Provider");
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// Binds the "?" markers by position, in the order the parameters were added, as OLE DB does.
    /// </summary>
    public class OleDbCommand : SqliteCommand
    {
        public new SqliteDataReader ExecuteReader()
        {
            NumberMarkers();
            return base.ExecuteReader();
        }

        public new int ExecuteNonQuery()
        {
            NumberMarkers();
            return base.ExecuteNonQuery();
        }

        /// <summary>
        /// SQLite binds by name only: the markers outside quoted literals become "?1", "?2"... and
        /// the parameters are named to match.
        /// </summary>
        private void NumberMarkers()
        {
            var count = 0;
            CommandText = Regex.Replace(CommandText, @"'[^']*'|\?", m => m.Value == "?" ? "?" + ++count : m.Value);
            for (var i = 0; i < Parameters.Count; i++)
            {
                Parameters[i].ParameterName = "?" + (i + 1);
            }
        }
    }

    public class OleDbParameter : SqliteParameter
    {
        public OleDbParameter(string parameterName, object value) : base(parameterName, value)
        {
        }
    }
}
