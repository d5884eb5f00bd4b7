// Stand-in for the maker's Common library (Common, Common.DB): database access through any ADO.NET
// provider registered in DbProviderFactories, the record query with its filters, sorting and
// paging, and connection-string helpers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Common
{
    /// <summary>Creates the ADO.NET objects of one provider.</summary>
    public class DbFactoryProvider
    {
        private readonly DbProviderFactory factory;
        private readonly bool isSqlite;

        public DbFactoryProvider(string providerName)
        {
            factory = DbProviderFactories.GetFactory(providerName);
            isSqlite = DB.DbUtils.GetDBType(providerName, null, out Enums.DBTypes dbType) && dbType == Enums.DBTypes.sqlite;
        }

        public DbConnection GetConnection()
        {
            return factory.CreateConnection();
        }

        public DbDataAdapter GetDataAdapter(DbCommand selectCommand)
        {
            DbDataAdapter adapter = factory.CreateDataAdapter();
            adapter.SelectCommand = selectCommand;
            if (isSqlite)
            {
                // The provider's own event (its adapter type is not known here).
                var rowUpdated = adapter.GetType().GetEvent("RowUpdated");
                rowUpdated.AddEventHandler(adapter, Delegate.CreateDelegate(rowUpdated.EventHandlerType, typeof(DbFactoryProvider).GetMethod(nameof(SqliteRowUpdated), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)));
            }
            return adapter;
        }

        /// <summary>An inserted record takes the auto-number the database gave it, so it can be updated and deleted later.</summary>
        private static void SqliteRowUpdated(object sender, RowUpdatedEventArgs e)
        {
            DataColumn key = e.Row.Table.Columns.Cast<DataColumn>().FirstOrDefault(c => c.AutoIncrement);
            if (e.StatementType != StatementType.Insert || e.Status != UpdateStatus.Continue || key == null) return;
            using (IDbCommand command = e.Command.Connection.CreateCommand())
            {
                command.CommandText = "SELECT last_insert_rowid()";
                e.Row[key] = command.ExecuteScalar();
            }
        }

        public DbCommandBuilder GetCommandBuilder()
        {
            return factory.CreateCommandBuilder();
        }
    }

    /// <summary>
    /// Builds the queries over a project's base query: schema, count, and records with the
    /// filters (as parameters), sorting and paging.
    /// </summary>
    public class DbQueryBuilder
    {
        private readonly string baseQuery;
        private readonly bool isMsSql2005;
        private readonly List<string> conditions = new List<string>();
        private readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
        private string orderBy;
        private int page;
        private int pageSize;

        public DbQueryBuilder(string baseQuery, bool isMsSql2005)
        {
            this.baseQuery = baseQuery.Trim().TrimEnd(';');
            this.isMsSql2005 = isMsSql2005;
        }

        public static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>Keeps only the records whose column, as text, is like the pattern (% and _ wildcards).</summary>
        public void AddFilter(string columnName, string likePattern)
        {
            string parameter = "@filter" + parameters.Count;
            conditions.Add(string.Format("CAST({0} AS VARCHAR(4000)) LIKE {1}", QuoteName(columnName), parameter));
            parameters.Add(new KeyValuePair<string, object>(parameter, likePattern));
        }

        public string GetSchemaQuery()
        {
            return baseQuery;
        }

        private string FilteredQuery()
        {
            if (conditions.Count == 0) return baseQuery;
            return string.Format("SELECT * FROM ({0}) q WHERE {1}", baseQuery, string.Join(" AND ", conditions));
        }

        public void ApplyCountQuery(DbCommandAdaptor command)
        {
            command.SetQuery(string.Format("SELECT COUNT(*) FROM ({0}) c", FilteredQuery()), parameters);
        }

        public void AddSorting(string orderColumn, bool ascending)
        {
            orderBy = string.IsNullOrEmpty(orderColumn) ? null : QuoteName(orderColumn) + (ascending ? " ASC" : " DESC");
        }

        /// <param name="page">1-based.</param>
        public void AddPaging(string orderColumn, bool ascending, int page, int pageSize)
        {
            AddSorting(orderColumn, ascending);
            this.page = Math.Max(1, page);
            this.pageSize = pageSize;
        }

        public void ApplyQuery(DbCommandAdaptor command)
        {
            var sql = new StringBuilder();
            if (pageSize > 0 && isMsSql2005)
            {
                sql.AppendFormat("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY {0}) AS RowNumber__, q.* FROM ({1}) q) p WHERE RowNumber__ > {2} AND RowNumber__ <= {3}",
                    orderBy ?? "(SELECT 0)", FilteredQuery(), (page - 1) * pageSize, page * pageSize);
            }
            else
            {
                sql.Append(conditions.Count > 0 || orderBy != null ? string.Format("SELECT * FROM ({0}) q", FilteredQuery()) : baseQuery);
                if (orderBy != null) sql.Append(" ORDER BY ").Append(orderBy);
                if (pageSize > 0) sql.AppendFormat(" LIMIT {0} OFFSET {1}", pageSize, (page - 1) * pageSize);
            }
            command.SetQuery(sql.ToString(), parameters);
        }
    }

    /// <summary>A command a query builder writes its query and parameters into.</summary>
    public abstract class DbCommandAdaptor : IDisposable
    {
        public abstract void SetQuery(string sql, IEnumerable<KeyValuePair<string, object>> parameters);

        public abstract void Fill(DataTable table);

        public virtual void Dispose()
        {
        }
    }

    public class DbCommandAdaptorOnDbCommand : DbCommandAdaptor
    {
        private readonly DbFactoryProvider provider;
        private readonly DbCommand command;

        public DbCommandAdaptorOnDbCommand(DbFactoryProvider provider, DbCommand command)
        {
            this.provider = provider;
            this.command = command;
        }

        public override void SetQuery(string sql, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            command.CommandText = sql;
            command.Parameters.Clear();
            foreach (var p in parameters)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = p.Key;
                parameter.Value = p.Value;
                command.Parameters.Add(parameter);
            }
        }

        public override void Fill(DataTable table)
        {
            using (DbDataAdapter adapter = provider.GetDataAdapter(command))
            {
                adapter.Fill(table);
            }
        }
    }

    /// <summary>An open connection that hands out commands to fill records with.</summary>
    public abstract class DbConnectionAdaptor : IDisposable
    {
        public abstract DbCommandAdaptor CreateCommand();

        public abstract void Dispose();
    }

    public class DbConnectionAdaptorOnDbConnection : DbConnectionAdaptor
    {
        private readonly DbFactoryProvider provider;
        private readonly DbConnection connection;

        public DbConnectionAdaptorOnDbConnection(DbFactoryProvider provider, string connectionString)
        {
            this.provider = provider;
            connection = provider.GetConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
        }

        public override DbCommandAdaptor CreateCommand()
        {
            return new DbCommandAdaptorOnDbCommand(provider, connection.CreateCommand());
        }

        public override void Dispose()
        {
            connection.Dispose();
        }
    }

    /// <summary>
    /// Access paging through DAO, a Windows COM library: on this platform there is no DAO, so
    /// opening one says so.
    /// </summary>
    public class DbConnectionAdaptorOnDAO : DbConnectionAdaptor
    {
        public DbConnectionAdaptorOnDAO(string accessFilePath)
        {
            throw new PlatformNotSupportedException("Paging an Access database needs DAO, which this platform does not have: " + accessFilePath);
        }

        public override DbCommandAdaptor CreateCommand()
        {
            throw new PlatformNotSupportedException();
        }

        public override void Dispose()
        {
        }
    }
}

namespace Common.DB
{
    public static class DbUtils
    {
        /// <summary>The database kind of a provider; false when the provider is not known.</summary>
        public static bool GetDBType(string providerName, string connectionString, out Enums.DBTypes dbType)
        {
            string name = (providerName ?? "").ToLowerInvariant();
            if (name.Contains("sqlite")) dbType = Enums.DBTypes.sqlite;
            else if (name == "system.data.sqlclient") dbType = Enums.DBTypes.mssql2005;
            else if (name.Contains("oracle")) dbType = Enums.DBTypes.oracle;
            else if (name == "system.data.oledb") dbType = Enums.DBTypes.access12_2003;
            else dbType = Enums.DBTypes.Unknown;
            return dbType != Enums.DBTypes.Unknown;
        }

        /// <summary>Restarts a table's auto-number after the largest key the table holds.</summary>
        public static void ResetIdentity(string providerName, string connectionString, string tableName, string columnName)
        {
            GetDBType(providerName, connectionString, out Enums.DBTypes dbType);
            var provider = new DbFactoryProvider(providerName);
            using (DbConnection connection = provider.GetConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    DbParameter table = command.CreateParameter();
                    table.ParameterName = "@table";
                    table.Value = tableName;
                    command.Parameters.Add(table);
                    switch (dbType)
                    {
                        case Enums.DBTypes.sqlite:
                            command.CommandText = string.Format("UPDATE sqlite_sequence SET seq = (SELECT IFNULL(MAX({0}), 0) FROM {1}) WHERE name = @table",
                                DbQueryBuilder.QuoteName(columnName), DbQueryBuilder.QuoteName(tableName));
                            break;
                        case Enums.DBTypes.mssql2005:
                            command.CommandText = "DECLARE @max INT; SELECT @max = ISNULL(MAX(" + DbQueryBuilder.QuoteName(columnName) + "), 0) FROM " + DbQueryBuilder.QuoteName(tableName) + "; DBCC CHECKIDENT (@table, RESEED, @max)";
                            break;
                        default:
                            throw new NotSupportedException("Reseeding an auto-number is not supported for " + dbType);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    public static class ConnectionStringUtils
    {
        private static readonly string[] FileExtensions = { ".mdb", ".accdb", ".db", ".sqlite", ".db3" };

        public static Dictionary<string, string> GetParams(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in builder.Keys)
            {
                result[key] = Convert.ToString(builder[key]);
            }
            return result;
        }

        /// <summary>Whether the connection string names a database file that must exist.</summary>
        public static bool ConnectionStringRequiresExisitingFile(string connectionString)
        {
            return GetParams(connectionString).TryGetValue("Data Source", out string source)
                && FileExtensions.Any(e => source.EndsWith(e, StringComparison.OrdinalIgnoreCase));
        }

        public static string GetDatabaseName(string connectionString)
        {
            Dictionary<string, string> p = GetParams(connectionString);
            foreach (string key in new[] { "Initial Catalog", "Database", "Data Source" })
            {
                if (p.TryGetValue(key, out string name)) return name;
            }
            return connectionString;
        }
    }
}
