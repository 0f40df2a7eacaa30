/*
 * Keeps the station data in one SQLite file and runs SQL against it. Open stores the connection
 * string and runs the embedded schema script, so it must be called before anything else. Execute,
 * Scalar and Query all go through Run, which opens a new connection, binds the named arguments,
 * runs the given work and closes the connection. Execute returns the affected row count, Scalar
 * returns the first column of the first row, and Query copies every row into a detached DataTable.
 */
using System;
using System.Data;
using System.IO;

using Microsoft.Data.Sqlite;

namespace MesServerFunctions
{
    /// <summary>
    /// The station database: one SQLite file, its schema (schema.sql) applied at start. Each
    /// call opens its own connection, so handlers on pool threads can query at the same time.
    /// </summary>
    public partial class Db
    {
        /// <summary>
        /// Set only by Open; every connection made afterwards is built from it.
        /// </summary>
        static string connectionString;

        public static void Open(string file)
        {
            connectionString = new SqliteConnectionStringBuilder { DataSource = file }.ToString();
            // The script is read from the assembly's embedded resource named schema.sql and run as
            // one command, so it may hold several statements.
            using (Stream stream = typeof(Db).Assembly.GetManifestResourceStream("schema.sql"))
            using (StreamReader reader = new StreamReader(stream))
            {
                Execute(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// The connection is disposed as soon as work returns, so work must finish with the command
        /// and any reader before it returns.
        /// </summary>
        static T Run<T>(string sql, (string, object)[] args, Func<SqliteCommand, T> work)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                foreach ((string name, object value) in args)
                {
                    // A null argument is bound as SQL NULL.
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                }
                return work(command);
            }
        }

        public static int Execute(string sql, params (string, object)[] args)
        {
            return Run(sql, args, command => command.ExecuteNonQuery());
        }

        public static object Scalar(string sql, params (string, object)[] args)
        {
            return Run(sql, args, command => command.ExecuteScalar());
        }

        public static DataTable Query(string sql, params (string, object)[] args)
        {
            return Run(sql, args, command =>
            {
                DataTable table = new DataTable();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Columns are typed object, so each cell keeps the type the reader gives
                        // it; an INTEGER comes back as long, which is why callers compare against
                        // 0L.
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    while (reader.Read())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                return table;
            });
        }
    }
}
