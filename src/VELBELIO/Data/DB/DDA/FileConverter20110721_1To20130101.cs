/*
 * Converts a VistaDB database file of format 20110721 revision 1 into an SQLite database of format
 * 20130101, and writes the result over the original path. Convert builds a fresh SQLite schema in
 * a temp file. Then, for each name in TableNames, it reads the SQLite column list, builds one
 * parameterized INSERT, and streams the VistaDB rows through GetValue and TranslateToSQLite into
 * it, dropping rows that fail the filters or a constraint. After all tables are copied it stamps
 * the user_version, deletes or clears dangling references, closes both databases, copies the temp
 * file over the source and deletes the temp file. Last, an optional sync database is upgraded with
 * a bundled SQL script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Data.SQLite;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Converters;
using System.Diagnostics;
using VELBELIO.Data.DB.DDA.Properties;

namespace VELBELIO.Data.DB.DDA
{
    public class FileConverter20110721_1To20130101 : NextDB.Converters.FileConverter
    {
        /// <summary>
        /// Tables are copied in this order. A name missing from the VistaDB file is logged and
        /// skipped. For each name, the SQLite schema's column list decides which VistaDB columns
        /// are read.
        /// </summary>
        public static readonly string[] TableNames = { "Category", "FactType", "Place", 
                                                "Fact", "HistoryList", "MediaFile", 
                                                "FileCategoryRel", "MediaLink",
                                                "Note", "Person", "Relationship", 
                                                "ChildRelationship", "Publication", 
                                                "Repository", "MasterSource", 
                                                "Source", "SourceLink",
                                                "Setting",
                                                "Task", "TaskCategory", "TaskCategoryRel",
                                                "WebLink", "Deleted" };

        /// <summary>
        /// Version descriptors this converter accepts and produces; the target number 20130101 is
        /// also written as the SQLite user_version in Convert.
        /// </summary>
        public override FileDescriptor Source { get { return new FileDescriptor(20110721, 1); } }
        public override FileDescriptor Target { get { return new FileDescriptor(20130101, 0); } }
        public override string ConverterPassword { get { return Password2; } }

        /// <summary>
        /// Maps an SQLite declared type name, matched case-insensitively through ToUpper, to the
        /// DbType used for the insert parameter and for TranslateToSQLite's defaults and
        /// conversions. For example "integer" becomes "INTEGER" and maps to Int64, while "INT" maps
        /// to Int32. An unlisted name throws ArgumentOutOfRangeException, which aborts Convert for
        /// the whole file.
        /// </summary>
        private System.Data.DbType SQLiteTypeNameToDbType(string typeName)
        {
            switch (typeName.ToUpper())
            {
                case "AUTOINCREMENT":
                case "BIGINT":
                case "COUNTER":
                case "IDENTITY":
                case "INTEGER":
                case "LONG":
                    return System.Data.DbType.Int64;
                case "INT":
                    return System.Data.DbType.Int32;
                case "SMALLINT":
                    return System.Data.DbType.Int16;
                case "TINYINT":
                    return System.Data.DbType.Byte;
                case "BIT":
                case "BOOL":
                case "BOOLEAN":
                case "LOGICAL":
                case "YESNO":
                    return System.Data.DbType.Boolean;
                case "DOUBLE":
                case "FLOAT":
                case "REAL":
                    return System.Data.DbType.Double;
                case "CURRENCY":
                case "DECIMAL":
                case "MONEY":
                case "NUMERIC":
                    return System.Data.DbType.Decimal;
                case "CHAR":
                case "LONGCHAR":
                case "LONGTEXT":
                case "LONGVARCHAR":
                case "NCHAR":
                case "NTEXT":
                case "NVARCHAR":
                case "STRING":
                case "TEXT":
                case "VARCHAR":
                case "MEMO":
                case "NOTE":
                    return System.Data.DbType.String;
                case "TIME":
                case "DATE":
                case "DATETIME":
                case "SMALLDATE":
                case "TIMESTAMP":
                    return System.Data.DbType.DateTime;
                case "BLOB":
                case "BINARY":
                case "VARBINARY":
                case "IMAGE":
                case "GENERAL":
                case "OLEOBJECT":
                    return System.Data.DbType.Binary;
                case "GUID":
                case "UNIQUEIDENTIFIER":
                    return System.Data.DbType.Guid;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The original file is overwritten only after every table has been copied and checked and
        /// both connections are closed. Any exception before File.Copy leaves the original file as
        /// it was: the VistaDB database is closed if still connected and the exception is rethrown.
        /// The temp file is deleted in every case.
        /// </summary>
        public override void Convert(string filename)
        {
            VistaDBDatabase ddaDb = OpenDda(filename, ConverterPassword);

            // Path.GetTempFileName creates an empty file, and CreateSQLiteDatabase then builds the
            // schema inside it.
            String tempDbFile = Path.GetTempFileName();
            try
            {
                using (SQLiteConnection sqliteDb = CreateSQLiteDatabase(tempDbFile))
                {
                    foreach (string tableName in TableNames)
                    {
                        Trace.TraceInformation("Copying contents of table '{0}'", tableName);

                        if (!ddaDb.IsTableExist(tableName))
                        {
                            Trace.TraceWarning("Table '{0}' does not exist", tableName);
                            continue;
                        }

                        // The third restriction value limits the rows to this table. The INSERT
                        // below has no column list, so the order of these rows must match the
                        // table's column order.
                        DataTable columns = sqliteDb.GetSchema("Columns", new String[] { null, null, tableName });
                        List<SQLiteColumnDef> columnDefs = new List<SQLiteColumnDef>(columns.Rows.Count);
                        foreach (DataRow column in columns.Rows)
                        {
                            // Required comes from is_nullable. It later decides whether a missing
                            // value gets a default in TranslateToSQLite, and whether an int zero
                            // in a 64-bit column becomes NULL.
                            SQLiteColumnDef colDef = new SQLiteColumnDef
                                                        {
                                                            Name = (string)column["column_name"],
                                                            Required = !(bool)column["is_nullable"],
                                                            Size = (int)column["character_maximum_length"],
                                                            Type = SQLiteTypeNameToDbType((string)column["data_type"]),
                                                        };
                            columnDefs.Add(colDef);
                        }

                        // One transaction per table, committed only after the whole table has been
                        // read, so each table's rows are written as one batch.
                        SQLiteTransaction transaction = sqliteDb.BeginTransaction();

                        VistaDBTable table = new VistaDBTable(ddaDb, tableName);
                        table.Open();
                        // Positions on the first row; the loop below ends when CheckEndOfSet
                        // reports the end.
                        table.First();

                        using (SQLiteCommand sqliteCmd = sqliteDb.CreateCommand())
                        {
                            // Example: for columns ID and Name of Category the text is "INSERT
                            // INTO Category VALUES(@ID,@Name)". The command and its parameters are
                            // reused for every row, and only the values change.
                            sqliteCmd.CommandText = string.Format("INSERT INTO {0} VALUES({1})", tableName, BuildValueList(columnDefs));

                            BuildParameters(sqliteCmd, columnDefs);

                            while (!CheckEndOfSet(table))
                            {
                                // insert becomes false when a row is filtered out. The break then
                                // leaves later parameters holding the previous row's values, which
                                // does no harm because the command is not executed.
                                bool insert = true;

                                foreach (SQLiteColumnDef colDef in columnDefs)
                                {
                                    // Translation runs before the filters below, so they test the
                                    // converted value, not the raw VistaDB one.
                                    object val = TranslateToSQLite(sqliteCmd, table, colDef, GetValue(table, colDef.Name));

                                    // Only Setting rows whose Name is in this list are copied;
                                    // every other setting row is dropped.
                                    if (tableName == "Setting" && colDef.Name == "Name")
                                    {
                                        if (!new[] {"ProjectID", "HomePerson", "CurrentPerson", "LatestSyncUpdate", "PeopleCollectionFactsToShow",
                                                    "SubmitterInfo", "PeCoFactTypes", "PlaceCollectionFactsToShow", "PersonsListSortKey",
                                                    "BookmarkedPeople", "AutoRINPersonEnabled", "AutoRINUnionEnabled", "Shutdown"}.Contains((string) val))
                                        {
                                            insert = false;
                                            break;
                                        }
                                    }

                                    // This test sees the translated value. An optional Int64
                                    // LinkID of zero has already become null and passes, so only
                                    // zeros that stayed ints are dropped, such as in a required or
                                    // 32-bit column. Task rows are exempt.
                                    if (tableName != "Task" && colDef.Name == "LinkID" && val is int && (int) val == 0)
                                    {
                                        insert = false; // skip bad data
                                        break;
                                    }

                                    PutValue(sqliteCmd, colDef.Name, val);
                                }

                                if (insert)
                                {
                                    try
                                    {
                                        // Every parameter is set at this point, because reaching
                                        // here means the column loop ran to completion.
                                        sqliteCmd.ExecuteNonQuery();
                                    }
                                    catch (SQLiteException ex)
                                    {
                                        // SQLite result code 19 is a constraint violation, such as
                                        // a duplicate key. Only that row is dropped and copying
                                        // continues, while any other SQLite error aborts the
                                        // conversion.
                                        if (ex.ErrorCode == 19) // constraint
                                        {
                                            // skip record
                                            Trace.TraceError("Record skipped : {0}", ex.Message);

                                            // the provider leaves the failed statement unreset: reset it before the next record
                                            try { sqliteCmd.Reset(); } catch (SQLiteException) { }
                                        }
                                        else
                                        {
                                            throw;
                                        }
                                    }
                                }

                                // Advances even after a filtered or failed row, so the loop always
                                // moves forward.
                                table.Next();
                            }
                        }

                        table.Close();

                        transaction.Commit();
                    }

                    using (SQLiteCommand sqliteCmd = sqliteDb.CreateCommand())
                    {
                        // Records the target format number in the SQLite user_version header
                        // field, matching Target.
                        sqliteCmd.CommandText = "PRAGMA user_version = 20130101";
                        sqliteCmd.ExecuteNonQuery();
                    }

                    // Runs only after every table is copied, because the reference checks span
                    // tables and a referenced row may come from a table copied later.
                    FixConstraints(sqliteDb);

                    // Closed before File.Copy so the temp database is complete. With pooling off
                    // in CreateSQLiteConnection, closing releases the file.
                    sqliteDb.Close();
                }

                ddaDb.Close();

                // Copy from temp file to real file

                File.Copy(tempDbFile, filename, true);
            }
            catch (Exception)
            {
                // Closes the source only if still connected, since the exception may come after
                // the normal ddaDb.Close above.
                if (ddaDb.Connected)
                    ddaDb.Close();
                throw;
            }
            finally
            {
                Trace.TraceInformation("Deleting temp file '{0}'", tempDbFile);
                // Runs on success and on failure, so the temp database never outlives Convert.
                File.Delete(tempDbFile);
            }

            // Reached only when conversion succeeded, since every failure path rethrows.
            CheckAndUpdateSyncBase();
        }

        /// <summary>
        /// Tells the copy loop when to stop. A critical VistaDB exception, or any non-VistaDB
        /// exception, counts as end of set and ends that table's copy quietly. A non-critical
        /// VistaDB exception returns false, so reading continues with the next row.
        /// </summary>
        bool CheckEndOfSet(VistaDBTable tbl)
        {
            try
            {
                return tbl.EndOfSet();
            }
            catch (VistaDBException ex)
            {
                if (ex.Critical)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Applies the bundled upgrade script to the sync database named by SyncFilename, only if a
        /// name is set and the file exists; otherwise it does nothing. The script runs in one
        /// transaction that is rolled back on any failure before the exception propagates, so the
        /// sync file is either fully upgraded or left as it was.
        /// </summary>
        private void CheckAndUpdateSyncBase()
        {
            if (!string.IsNullOrEmpty(SyncFilename))
            {
                if (File.Exists(SyncFilename))
                {
                    using (SQLiteConnection connection = CreateSQLiteConnection(SyncFilename, Password3))
                    {
                        connection.Open();
                        SQLiteTransaction transaction = connection.BeginTransaction();
                        try
                        {
                            using (SQLiteCommand cmd = connection.CreateCommand())
                            {
                                cmd.CommandText = Resources.SQL20110721_1To20130101;
                                cmd.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                        catch (Exception e)
                        {
                            transaction.Rollback();
                            throw e;
                        }
                        finally
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs two passes, in this order. First it deletes rows whose required parent is missing,
        /// then it sets to NULL optional references that point at missing rows. Deleting first
        /// matters because deleted rows, such as a ChildRelationship, can be targets of Person
        /// references that the second pass then clears.
        /// </summary>
        private void FixConstraints(SQLiteConnection connection)
        {
            Trace.TraceInformation("Checking constraints");

            DeleteRecordsForNonExistentReferences(connection);
            DeleteReferencesForNonExistentRecords(connection);
        }

        /// <summary>
        /// Each tuple is (table, reference column, referenced table). Rows of the first table whose
        /// non-null reference matches no ID in the referenced table are deleted outright.
        /// </summary>
        private void DeleteRecordsForNonExistentReferences(SQLiteConnection connection)
        {
            Tuple<string, string, string>[] tableRefs = new Tuple<string, string, string>[]
                                                            {
                                                                new Tuple<string, string, string>("ChildRelationship", "PersonID", "Person"),
                                                                new Tuple<string, string, string>("ChildRelationship", "RelationshipID", "Relationship"),
                                                                new Tuple<string, string, string>("Fact", "FactTypeID", "FactType"),
                                                                new Tuple<string, string, string>("FileCategoryRel", "MediaFileID", "MediaFile"),
                                                                new Tuple<string, string, string>("FileCategoryRel", "CategoryID", "Category"),
                                                                new Tuple<string, string, string>("MediaLink", "MediaFileID", "MediaFile"),
                                                                new Tuple<string, string, string>("SourceLink", "SourceID", "Source"),
                                                                new Tuple<string, string, string>("TaskCategoryRel", "TaskID", "Task"),
                                                                new Tuple<string, string, string>("TaskCategoryRel", "TaskCategoryID", "TaskCategory"),
                                                            };

            foreach (var tableRef in tableRefs)
            {
                string theTable = tableRef.Item1;
                string theReference = tableRef.Item2;
                string theReferencedTable = tableRef.Item3;

                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    // The LEFT JOIN keeps every row of the referring table and leaves p.ID NULL
                    // where no target matches, so the WHERE selects exactly the orphans. Rows
                    // whose reference is NULL are not treated as orphans.
                    cmd.CommandText = string.Format("SELECT c.ID, c.{0}, p.ID FROM {2} c LEFT JOIN {1} p ON c.{0} = p.ID WHERE c.{0} IS NOT NULL AND p.ID IS NULL", theReference, theReferencedTable, theTable);
                    // IDs are collected while reading and deleted in one statement once the reader
                    // is disposed, so the table is not changed while it is being read.
                    List<long> deleteIds = new List<long>();
                    using (SQLiteDataReader recordReader = cmd.ExecuteReader())
                    {
                        while (recordReader.Read())
                        {
                            long theID = recordReader.GetInt64(0);
                            long referencedID = recordReader.GetInt64(1);
                            Trace.TraceWarning("Deleting {4} {1} because {3} {0} does not exist", referencedID, theID, theReference, theReferencedTable, theTable);
                            deleteIds.Add(theID);
                        }
                    }

                    if (deleteIds.Count > 0)
                    {
                        // Example: orphans 5 and 9 in Fact give "DELETE FROM Fact WHERE ID IN
                        // (5,9)". The IDs were read as long, so joining them yields valid SQL.
                        cmd.CommandText = string.Format("DELETE FROM {1} WHERE ID IN ({0})", string.Join(",", deleteIds), theTable);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same tuple layout and orphan query as the deletion pass above. Here the
        /// referring row is kept, and only the dangling column is set to NULL; these references are
        /// allowed to be absent.
        /// </summary>
        private void DeleteReferencesForNonExistentRecords(SQLiteConnection connection)
        {
            Tuple<string, string, string>[] tableRefs = new Tuple<string, string, string>[]
                                                            {
                                                                new Tuple<string, string, string>("Person", "NameFactID", "Fact"),
                                                                new Tuple<string, string, string>("Person", "SexFactID", "Fact"),
                                                                new Tuple<string, string, string>("Person", "BirthFactID", "Fact"),
                                                                new Tuple<string, string, string>("Person", "BirthPlaceID", "Place"),
                                                                new Tuple<string, string, string>("Person", "DeathFactID", "Fact"),
                                                                new Tuple<string, string, string>("Person", "DeathPlaceID", "Place"),
                                                                new Tuple<string, string, string>("Person", "MarriageFactID", "Fact"),
                                                                new Tuple<string, string, string>("Person", "MarriagePlaceID", "Place"),
                                                                new Tuple<string, string, string>("Person", "PreferredRelID", "Relationship"),
                                                                new Tuple<string, string, string>("Person", "PreferredChildRelID", "ChildRelationship"),
                                                                new Tuple<string, string, string>("Person", "PreferredMediaFileID", "MediaFile"),
                                                                new Tuple<string, string, string>("Relationship", "Person1ID", "Person"),
                                                                new Tuple<string, string, string>("Relationship", "Person2ID", "Person"),
                                                                new Tuple<string, string, string>("Fact", "PlaceID", "Place"),
                                                                new Tuple<string, string, string>("Source", "MasterSourceID", "MasterSource"),
                                                                new Tuple<string, string, string>("MasterSource", "RepositoryID", "Repository"),
                                                            };

            foreach (var tableRef in tableRefs)
            {
                string theTable = tableRef.Item1;
                string theReference = tableRef.Item2;
                string theReferencedTable = tableRef.Item3;

                using (SQLiteCommand cmd = connection.CreateCommand())
                {
                    cmd.CommandText = string.Format("SELECT c.ID, c.{0}, p.ID FROM {2} c LEFT JOIN {1} p ON c.{0} = p.ID WHERE c.{0} IS NOT NULL AND p.ID IS NULL", theReference, theReferencedTable, theTable);
                    List<long> nullifyIds = new List<long>();
                    using (SQLiteDataReader recordReader = cmd.ExecuteReader())
                    {
                        while (recordReader.Read())
                        {
                            long theID = recordReader.GetInt64(0);
                            long referencedId = recordReader.GetInt64(1);
                            Trace.TraceWarning("Deleting reference to {2} {0} from {4} {1} because it does not exist in {3}", referencedId, theID, theReference, theReferencedTable, theTable);
                            nullifyIds.Add(theID);
                        }
                    }

                    if (nullifyIds.Count > 0)
                    {
                        // Example: Person rows 3 and 7 with a missing BirthPlaceID give "UPDATE
                        // Person SET BirthPlaceID = NULL WHERE ID IN (3,7)".
                        cmd.CommandText = string.Format("UPDATE {2} SET {1} = NULL WHERE ID IN ({0})", string.Join(",", nullifyIds), theReference, theTable);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Opens a new SQLite connection on filename, then runs the schema script and the index
        /// script from resources in one transaction. On failure the connection is disposed and the
        /// exception rethrown. On success the open connection is returned and the caller owns it,
        /// as Convert does through a using block.
        /// </summary>
        private SQLiteConnection CreateSQLiteDatabase(string filename)
        {
            SQLiteConnection result = CreateSQLiteConnection(filename, Password3);
            result.Open();
            try
            {
                SQLiteTransaction transaction = result.BeginTransaction();
                using (SQLiteCommand cmd = result.CreateCommand())
                {
                    cmd.CommandText = Resources.SQLite;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = Resources.SQLite_Index;
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch (Exception)
            {
                result.Dispose();
                throw;
            }
            return result;
        }

        private static string BuildValueList(IEnumerable<SQLiteColumnDef> columns)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var column in columns)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.AppendFormat("@{0}", column.Name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Adds one typed parameter per column, named to match BuildValueList and the lookups in
        /// PutValue.
        /// </summary>
        private static void BuildParameters(SQLiteCommand cmd, IEnumerable<SQLiteColumnDef> columns)
        {
            foreach (var column in columns)
            {
                cmd.Parameters.Add("@" + column.Name, column.Type);
            }
        }

        /// <summary>
        /// Turns a raw VistaDB value into what the SQLite parameter should hold, chosen by the
        /// target column's DbType. A null in a required column first gets a type default. The later
        /// steps adjust dates, GUID strings, int booleans, optional zero IDs and text. A value no
        /// step matches is returned unchanged.
        /// </summary>
        private static object TranslateToSQLite(SQLiteCommand cmd, VistaDBTable tbl, SQLiteColumnDef col, object val)
        {
            System.Data.DbType fieldType = col.Type;

            // Defaults are 0 for numbers, DateTime.MinValue for dates, false for booleans, a new
            // GUID per row, and an empty string for text. Note.Category is the exception among
            // text columns and gets "0". Other types such as Binary stay null.
            if (val == null && col.Required)
            {
                Trace.TraceWarning("Choosing default value for column '{0}' in table '{1}'", col.Name, tbl.TableName);
                switch (fieldType)
                {
                    case System.Data.DbType.Decimal:
                    case System.Data.DbType.Double:
                    case System.Data.DbType.Int16:
                        return 0;
                    case System.Data.DbType.Int32:
                    case System.Data.DbType.Int64:
                        return 0;
                    case System.Data.DbType.DateTime:
                        return DateTime.MinValue;
                    case System.Data.DbType.Boolean:
                        return false;
                    case System.Data.DbType.Guid:
                        return Guid.NewGuid();
                    case System.Data.DbType.String:
                        if (tbl.TableName == "Note" && col.Name == "Category")
                        {
                            return "0";
                        }
                        return string.Empty;
                    default:
                        break;
                }
            }

            // Dates are sent as UTC, matching the connection's DateTimeKind.Utc. A
            // DateTime.MinValue default returned above skips this step.
            if (fieldType == System.Data.DbType.DateTime && val is DateTime)
            {
                return ((DateTime)val).ToUniversalTime();
            }

            // A GUID string that does not parse is logged and replaced by a new GUID, so the row
            // can still be inserted.
            if (fieldType == System.Data.DbType.Guid && val is string)
            {
                Guid result;
                if (!Guid.TryParse((string)val, out result))
                {
                    Trace.TraceError("Invalid value for GUID: {0}", val);
                    result = Guid.NewGuid();
                }
                return result;
            }

            // Only the int 1 maps to true; 0, 2 and -1 all become false.
            if (fieldType == System.Data.DbType.Boolean && val is int)
            {
                return ((int)val == 1) ? true : false;
            }

            // An optional 64-bit column holding int 0 is written as NULL, so a zero ID is stored
            // as no reference; a required column keeps 0.
            if (fieldType == System.Data.DbType.Int64 && val is int && (int)val == 0 && !col.Required)
            {
                return null;
            }

            if (fieldType == System.Data.DbType.String)
            {
                string strVal = null;

                // Byte arrays are decoded as UTF-16 little-endian through Encoding.Unicode. A
                // value that is neither bytes nor string leaves strVal null.
                if (val is byte[])
                {
                    // Unicode?

                    strVal = Encoding.Unicode.GetString((byte[])val);
                }
                if (val is string)
                {
                    strVal = (string)val;
                }

                // RTF text in Note.NoteText and Source.Footnote is returned as is; all other text
                // goes through Unescape.
                if (((tbl.TableName == "Note" && col.Name == "NoteText") || (tbl.TableName == "Source" && col.Name == "Footnote")) && strVal.IsRtf())
                {
                    return strVal;
                }

                return strVal.Unescape();
            }

            return val;
        }

        /// <summary>
        /// Reads one column of the current VistaDB row by name. NULL is checked first, so the
        /// readers below see only non-null values. NText columns wider than 1024 are read with
        /// GetMemo, DateTime columns with GetDateTimeEx by column index, and all others with
        /// GetObject.
        /// </summary>
        private static object GetValue(VistaDBTable tbl, string columnName)
        {
            if (tbl.GetNull(columnName))
            {
                return null;
            }

            if (tbl.Columns[columnName].VistaDBType == VistaDBType.NText && tbl.Columns[columnName].ColumnWidth > 1024)
            {
                return tbl.GetMemo(columnName);
            }

            if (tbl.Columns[columnName].VistaDBType == VistaDBType.DateTime)
            {
                return tbl.GetDateTimeEx(tbl.ColumnIndex(columnName));
            }

            return tbl.GetObject(columnName);
        }

        /// <summary>
        /// The parameter must already exist, added by BuildParameters under the same "@" name.
        /// </summary>
        private static void PutValue(SQLiteCommand cmd, string columnName, object val)
        {
            cmd.Parameters["@" + columnName].Value = val;
        }

        /// <summary>
        /// Opens the source file read-only and exclusive, with the converter password and no
        /// cipher, so no other connection shares it during the copy.
        /// </summary>
        private static VistaDBDatabase OpenDda(string filename, string password)
        {
            VistaDBDatabase db = new VistaDBDatabase(filename)
            {
                DatabaseName = filename,
                Password = password,
                Cypher = CypherType.None,
                Exclusive = true,
                ReadOnly = true,
            };

            db.Connect();
            return db;
        }

        /// <summary>
        /// Builds an unopened connection, used both for the temp database and for the sync file. A
        /// memory journal and synchronous off trade durability for speed. Pooling off makes Close
        /// really release the file, and DateTimeKind.Utc matches the UTC dates produced by
        /// TranslateToSQLite.
        /// </summary>
        private static SQLiteConnection CreateSQLiteConnection(string filename, string password)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder()
            {
                DataSource = NextDbUtil.PrepareDataSourceFilePath(filename),
                JournalMode = SQLiteJournalModeEnum.Memory,
                SyncMode = SynchronizationModes.Off,
                Pooling = false,
                Password = password,
                DateTimeKind = DateTimeKind.Utc,
            };

            return new SQLiteConnection(builder.ConnectionString);
        }
    }
}
