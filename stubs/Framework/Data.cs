// Stand-in for the maker's data framework (MIROLIX.Core): the connection to the database named in config,
// the creation of the database from its schema files, and the base of business classes (Result, transaction flag).
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using MIROLIX.Core.Entities.Base;

namespace MIROLIX.Core.Data
{
    public static class Database
    {
        static readonly object creating = new object();

        /// <summary>Connection string "SGR" of the config file, through its provider (Mono.Data.Sqlite here).</summary>
        public static DbConnection Open()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["SGR"];
            DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>Makes the database file of the connection string from the scripts that appSettings
        /// "DatabaseScripts" lists (beside the assemblies), when the file does not exist yet.</summary>
        public static void EnsureCreated()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = ConfigurationManager.ConnectionStrings["SGR"].ConnectionString;
            string dataFile = builder["Data Source"].ToString()
                .Replace("|DataDirectory|", (string)AppDomain.CurrentDomain.GetData("DataDirectory") ?? ".");
            lock (creating)
            {
                if (File.Exists(dataFile)) return;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataFile)));
                string binFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.RelativeSearchPath ?? "");
                using (DbConnection connection = Open())
                    foreach (string script in ConfigurationManager.AppSettings["DatabaseScripts"].Split(';'))
                        using (DbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = File.ReadAllText(Path.Combine(binFolder, script.Trim()));
                            command.ExecuteNonQuery();
                        }
            }
        }

        public static DbCommand Command(DbConnection connection, DbTransaction transaction, string sql, object[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                object value = parameters[i] is bool ? ((bool)parameters[i] ? 1 : 0) : parameters[i];
                parameter.Value = value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>Runs a query whose values are @p0, @p1... and returns its rows.</summary>
        public static DataTable Select(DbConnection connection, DbTransaction transaction, string sql, params object[] parameters)
        {
            using (DbCommand command = Command(connection, transaction, sql, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                for (int i = 0; i < reader.FieldCount; i++)
                    table.Columns.Add(reader.GetName(i), typeof(object));
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                return table;
            }
        }

        public static DataTable Select(string sql, params object[] parameters)
        {
            using (DbConnection connection = Open())
                return Select(connection, null, sql, parameters);
        }
    }
}

namespace MIROLIX.Core.Business.Base
{
    /// <summary>Base of the business classes: failures are kept in Result instead of thrown.</summary>
    public abstract class BusinessBase
    {
        public Result Result { get; set; } = new Result();
        public bool TransactionScopeEnabled { get; set; }

        protected BusinessBase(bool transactionScopeEnabled = false)
        {
            TransactionScopeEnabled = transactionScopeEnabled;
        }

        /// <summary>Runs work on one connection and transaction; on an exception rolls back, sets Result and
        /// returns the type's default (null, 0, false).</summary>
        protected T Run<T>(Func<DbConnection, DbTransaction, T> work)
        {
            Result = new Result();
            try
            {
                using (DbConnection connection = Data.Database.Open())
                using (DbTransaction transaction = connection.BeginTransaction())
                {
                    T value = work(connection, transaction);
                    transaction.Commit();
                    return value;
                }
            }
            catch (Exception ex)
            {
                Result.HasError = true;
                Result.Exception = ex;
                return default(T);
            }
        }

        protected DataTable Select(string sql, params object[] parameters)
        {
            return Run((c, t) => Data.Database.Select(c, t, sql, parameters));
        }

        protected static int Execute(DbConnection connection, DbTransaction transaction, string sql, params object[] parameters)
        {
            using (DbCommand command = Data.Database.Command(connection, transaction, sql, parameters))
                return command.ExecuteNonQuery();
        }

        protected static long Insert(DbConnection connection, DbTransaction transaction, string sql, params object[] parameters)
        {
            Execute(connection, transaction, sql, parameters);
            using (DbCommand command = Data.Database.Command(connection, transaction, "SELECT last_insert_rowid()", new object[0]))
                return Convert.ToInt64(command.ExecuteScalar());
        }
    }
}

namespace MIROLIX.Core.Entities.Base
{
    public class Result
    {
        public bool HasError { get; set; }
        public Exception Exception { get; set; }
    }
}
