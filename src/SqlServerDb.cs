/*
 * Runs SQL against SQL Server using a new SqlConnection per call, built from the stored string and
 * closed in a finally block. Select and SelectOne pass each row to the adapter as a
 * column-name-to-value dictionary, with names kept exactly as returned. SetParameter binds the
 * parameter object's members by name. The Table member is instead quoted, splitting at each dot,
 * and spliced in at "#Table".
 */
using Solterix.SF.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Solterix.SF.Dal
{
    public class SqlServerDb : DbBase, IDb
    {
        /// <summary>
        /// Only the string is kept; calls share no open connection state.
        /// </summary>
        private string connectionString { get; set; }

        public SqlServerDb(string connectionString)
        {
            this.connectionString = connectionString;
        }

        #region SELECT
        public List<T> Select<T>(string selectQuery, dynamic parameters = null) where T : class
        {
            // Each call gets its own connection, so calls on one instance do not have to wait for
            // one another to close it.
            var connection = new SqlConnection(connectionString);
            var result = new List<T>();

            using (var cmd = new SqlCommand())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = connection;
                    cmd.CommandText = selectQuery;

                    SetParameter(cmd, parameters);

                    cmd.Connection.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ToDictionary throws on duplicate column names, for example two
                            // unaliased columns both named Id in a join.
                            var dictionary = Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue);

                            var mappedObj = adapter.MapReaderDictionary<T>(dictionary);

                            result.Add(mappedObj);
                        }
                    }
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }

            return result;
        }
        #endregion


        #region SELECT ONE
        /// <summary>
        /// Returns the first row's mapped object, or null when the query returns no rows.
        /// </summary>
        public T SelectOne<T>(string selectQuery, dynamic parameters = null) where T : class
        {
            T result = null;
            var connection = new SqlConnection(connectionString);

            using (var cmd = new SqlCommand())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = connection;
                    cmd.CommandText = selectQuery;

                    SetParameter(cmd, parameters);

                    cmd.Connection.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var dictionary = Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue);

                            result = adapter.MapReaderDictionary<T>(dictionary);
                        }
                    }
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }
            return result;
        }
        #endregion


        #region INSERT
        /// <summary>
        /// Executes without reading results; the same "#Table" splice and parameter binding apply
        /// as in the selects.
        /// </summary>
        public void Run(string insertQuery, dynamic parameters = null)
        {
            var connection = new SqlConnection(connectionString);

            using (var cmd = new SqlCommand())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = connection;
                    cmd.CommandText = insertQuery;

                    SetParameter(cmd, parameters);

                    cmd.Connection.Open();
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }
        }
        #endregion



        #region Shared
        /// <summary>
        /// Must run after CommandText is set, since the Table member rewrites it. Every other
        /// member is added by key, with null sent as DBNull.
        /// </summary>
        private void SetParameter(SqlCommand command, dynamic parameters)
        {
            if (parameters != null)
            {
                var dictionaryParameters = (IDictionary<string, object>)adapter.GetMembersKeyValue(parameters);

                foreach (var parameter in dictionaryParameters)
                {
                    if (parameter.Key == Constants.TableLiteral)
                    {
                        // A null Table value throws on ToString before any replacement.
                        command.CommandText = command.CommandText.Replace("#" + Constants.TableLiteral, QuoteTableName(parameter.Value.ToString()));
                    } else
                    {
                        command.Parameters.Add(new SqlParameter(parameter.Key, parameter.Value == null ? DBNull.Value : parameter.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Quotes each dot-separated part and escapes "]" as "]]". For example, "dbo.Orders"
        /// becomes "[dbo].[Orders]" and "a]b" becomes "[a]]b]". A dot inside brackets is split too.
        /// </summary>
        private static string QuoteTableName(string name)
        {
            var parts = name.Split('.');
            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i].Trim();
                if (part.Length >= 2 && part[0] == '[' && part[part.Length - 1] == ']')
                {
                    // Unescaping first keeps already-quoted input from being doubled: "[My]]Tab]"
                    // becomes "My]Tab", then "[My]]Tab]" again.
                    part = part.Substring(1, part.Length - 2).Replace("]]", "]");
                }
                parts[i] = "[" + part.Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }

        #endregion
    }
}
