// Stand-in for the maker's DataImportExport library, its database side: records read from a file
// inserted into the project's table through the project's ADO.NET provider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;

namespace DataImportExport.Connections
{
    public static class TableImporter
    {
        /// <summary>The project's table: the first key of the connection's queries.</summary>
        public static string GetTableName(ProjectConnectionSettings connection)
        {
            return connection.QueryStrings.GetKey(0);
        }

        /// <summary>
        /// Inserts the records (the first one the header naming the table's columns) into the
        /// project's table, all in one transaction, and returns how many were inserted.
        /// </summary>
        /// <exception cref="InvalidDataException">The header names a column the table lacks, or a value does not fit its column; nothing is written.</exception>
        public static int Import(ProjectConnectionSettings connection, IList<object[]> records)
        {
            if (records.Count == 0)
            {
                throw new InvalidDataException("The file holds no header row naming the table's columns.");
            }
            string table = GetTableName(connection);
            string[] header = records[0].Select(h => Convert.ToString(h, CultureInfo.InvariantCulture).Trim()).ToArray();
            var provider = new DbFactoryProvider(connection.ProviderName);
            using (DbConnection db = provider.GetConnection())
            {
                db.ConnectionString = connection.ConnectionString;
                db.Open();
                var schema = new DataTable();
                using (DbCommand select = db.CreateCommand())
                {
                    select.CommandText = "SELECT * FROM " + DbQueryBuilder.QuoteName(table);
                    using (DbDataAdapter adapter = provider.GetDataAdapter(select))
                    {
                        adapter.FillSchema(schema, SchemaType.Source);
                    }
                }
                string[] unknown = header.Where(h => !schema.Columns.Contains(h)).ToArray();
                if (unknown.Length > 0)
                {
                    throw new InvalidDataException(string.Format("The table {0} has no column named {1}. Nothing was imported.",
                        table, string.Join(", ", unknown.Select(h => "\"" + h + "\""))));
                }
                DataColumn[] columns = header.Select(h => schema.Columns[h]).ToArray();
                using (DbTransaction transaction = db.BeginTransaction())
                using (DbCommand insert = db.CreateCommand())
                {
                    insert.Transaction = transaction;
                    insert.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", DbQueryBuilder.QuoteName(table),
                        string.Join(", ", columns.Select(c => DbQueryBuilder.QuoteName(c.ColumnName))),
                        string.Join(", ", columns.Select((c, i) => "@p" + i)));
                    foreach (DataColumn column in columns)
                    {
                        DbParameter parameter = insert.CreateParameter();
                        parameter.ParameterName = "@p" + insert.Parameters.Count;
                        insert.Parameters.Add(parameter);
                    }
                    for (int r = 1; r < records.Count; r++)
                    {
                        object[] record = records[r];
                        if (record.Length > columns.Length)
                        {
                            throw new InvalidDataException(string.Format("Record {0} has more values than the header names columns. Nothing was imported.", r));
                        }
                        for (int i = 0; i < columns.Length; i++)
                        {
                            insert.Parameters[i].Value = ConvertValue(i < record.Length ? record[i] : null, columns[i], r);
                        }
                        insert.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            return records.Count - 1;
        }

        /// <summary>A value read from a file as the column's type; empty text is no value.</summary>
        private static object ConvertValue(object value, DataColumn column, int record)
        {
            if (value == null || value as string == "")
            {
                return DBNull.Value;
            }
            try
            {
                if (column.DataType.IsInstanceOfType(value)) return value;
                if (value is string text) return TypeDescriptor.GetConverter(column.DataType).ConvertFromString(null, CultureInfo.CurrentCulture, text);
                return Convert.ChangeType(value, column.DataType, CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException(string.Format("Record {0}: \"{1}\" is not a value for the column {2} ({3}). Nothing was imported.",
                    record, value, column.ColumnName, column.DataType.Name), ex);
            }
        }
    }
}
