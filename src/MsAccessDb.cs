/*
 * Runs SQL through one OLE DB connection that is kept for the instance's lifetime. The connection
 * is opened for each call and closed in a finally block. Select and SelectOne rewrite dots inside
 * bracketed names to "__" before running, and restore them in the column names of each row. Each
 * row is then passed to the adapter as a name-to-value dictionary. SetParameter binds the
 * parameter object's members, except the Table member, which is spliced into the text at "#Table"
 * after quoting.
 */
using Solterix.SF.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text.RegularExpressions;

namespace Solterix.SF.Dal
{
    public class MsAccessDb : DbBase, IDb
    {
        /// <summary>
        /// The one connection is reused by every call, so each call must close it before the next
        /// one opens it.
        /// </summary>
        private OleDbConnection connection { get; set; }

        public MsAccessDb(string connectionString)
        {
            connection = new OleDbConnection(connectionString);
        }

        #region SELECT
        /// <summary>
        /// Returns one mapped object per row, or an empty list when there are no rows.
        /// </summary>
        public List<T> Select<T>(string selectQuery, dynamic parameters = null) where T : class
        {
            var result = new List<T>();

            using (var cmd = new OleDbCommand())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = connection;
                    // Dots inside bracketed names, such as "[A.B]" aliases, become "__"; literals and
                    // other dots are left as written. Column names are mapped back below.
                    cmd.CommandText = Regex.Replace(selectQuery, @"'[^']*'|\[[^\]]*\]", m => m.Value[0] == '[' ? m.Value.Replace(".", "__") : m.Value);

                    SetParameter(cmd, parameters);

                    // The finally block closes the connection even when Open, the reader or the
                    // mapping throws.
                    cmd.Connection.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // For example, "[A.B]" is sent as "[A__B]", the reader names the
                            // column "A__B", and the key becomes "A.B". Duplicate column names,
                            // such as two unnamed expressions, make ToDictionary throw.
                            var dictionary = Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue).ToDictionary(k => k.Key.Replace("__", "."), v => v.Value);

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
        /// Maps only the first row; extra rows are ignored, and null is returned when there is
        /// none.
        /// </summary>
        public T SelectOne<T>(string selectQuery, dynamic parameters = null) where T : class
        {
            T result = null;

            using (var cmd = new OleDbCommand())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = connection;
                    cmd.CommandText = Regex.Replace(selectQuery, @"'[^']*'|\[[^\]]*\]", m => m.Value[0] == '[' ? m.Value.Replace(".", "__") : m.Value);

                    SetParameter(cmd, parameters);

                    cmd.Connection.Open();

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            var dictionary = Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, reader.GetValue).ToDictionary(k => k.Key.Replace("__", "."), v => v.Value);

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


        #region RUN
        /// <summary>
        /// Unlike the select methods, no bracket-dot rewrite is applied, so only the "#Table"
        /// splice changes the text.
        /// </summary>
        public void Run(string query, dynamic parameters = null) 
        {
            using (var cmd = new OleDbCommand())
            {
                try
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = connection;
                    cmd.CommandText = query;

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
        /// Must run after CommandText is set, because the Table member edits it. OLE DB binds
        /// text-command parameters by position, so the adapter's member order must match the "?"
        /// placeholders.
        /// </summary>
        private void SetParameter(OleDbCommand command, dynamic parameters)
        {
            if (parameters != null)
            {
                var dictionaryParameters = (IDictionary<string, object>)adapter.GetMembersKeyValue(parameters);

                foreach (var parameter in dictionaryParameters)
                {
                    if (parameter.Key == Constants.TableLiteral)
                    {
                        // Replaces every "#Table". This runs after the dot rewrite, so a dotted
                        // name stays as written. A null Table value throws here.
                        command.CommandText = command.CommandText.Replace("#" + Constants.TableLiteral, QuoteTableName(parameter.Value.ToString()));
                    } else
                    {
                        // Null is converted to DBNull because OLE DB treats a null value as an
                        // unset parameter.
                        command.Parameters.Add(new OleDbParameter(parameter.Key, parameter.Value == null ? DBNull.Value : parameter.Value));
                    }
                }
            }
        }

        /// <summary>
        /// Strips one outer bracket pair and rejects any other bracket. For example, " [Orders] "
        /// becomes "[Orders]", "db.Orders" becomes "[db.Orders]", and "a]b" throws
        /// ArgumentException.
        /// </summary>
        private static string QuoteTableName(string name)
        {
            var part = name.Trim();
            if (part.Length >= 2 && part[0] == '[' && part[part.Length - 1] == ']')
            {
                part = part.Substring(1, part.Length - 2);
            }
            if (part.IndexOfAny(new[] { '[', ']' }) >= 0)
            {
                throw new ArgumentException("Invalid table name.", nameof(name));
            }
            return "[" + part + "]";
        }

        #endregion
    }
}
