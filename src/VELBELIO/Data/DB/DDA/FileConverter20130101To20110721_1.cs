/*
 * Converts a database file in place from an SQLite file into a VistaDB file, then copies the
 * result over the original path. Convert opens the source with CreateSQLiteConnection and builds
 * an empty VistaDB database in a temporary file with CreateDdaDatabase. It then walks the static
 * Tables array in order, reads every source row, and writes each value through TranslateToVistaDb
 * and PutValue. Tables holds the whole target schema and drives both table creation and the copy
 * loop, so a table or column added there is both created and copied. Setting rows are renumbered,
 * and only those whose Name is in a fixed list are kept.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using VELBELIO.Data.NextDB;
using VELBELIO.Data.NextDB.Converters;
using System.Data;
using System.Data.SQLite;
using VistaDB;

namespace VELBELIO.Data.DB.DDA
{
    // Convert DDA from 20130101 to 20110721_1
    public class FileConverter20130101To20110721_1 : FileConverter
    {
        /// <summary>
        /// Target schema, filled once by the static constructor and never replaced.
        /// CreateDdaDatabase creates every entry in array order, and Convert copies rows in that
        /// same order. Each column Name is used both as the VistaDB column name and as the SQLite
        /// column to read, so a definition whose name is missing from the source table makes the
        /// copy fail.
        /// </summary>
        private static readonly VistaDBTableDef[] Tables;

        /// <summary>
        /// Descriptor of the file this converter reads; a new instance is built on every get.
        /// </summary>
        public override FileDescriptor Source
        {
            // The first number is the file version and the second is the revision this converter
            // accepts as input.
            get { return new FileDescriptor(20130101, 0); }
        }

        /// <summary>
        /// Descriptor of the file this converter produces. Convert writes the same two numbers into
        /// the new database through UpdateFileVersion and UpdateFileRevision, so the descriptor and
        /// the file agree.
        /// </summary>
        public override FileDescriptor Target
        {
            // The 20110721 and 1 here must stay in step with the arguments to UpdateFileVersion
            // and UpdateFileRevision in Convert.
            get { return new FileDescriptor(20110721, 1); }
        }

        /// <summary>
        /// Password used to open the SQLite source in Convert. The VistaDB file that is produced
        /// uses Password2 instead, set in CreateDdaDatabase.
        /// </summary>
        public override string ConverterPassword
        {
            // Password3 comes from the base class and is passed straight to the SQLite connection
            // string builder.
            get { return Password3; }
        }

        /// <summary>
        /// Replaces the file at filename with a converted copy. The new database is built
        /// completely in a temporary file and is copied over filename only after both connections
        /// are closed. Any exception before that copy leaves filename as it was. The temporary file
        /// is removed whether the conversion succeeds or fails.
        /// </summary>
        public override void Convert(string filename)
        {
            // The using block disposes the SQLite connection even when the catch block rethrows.
            // The connection is also closed explicitly before the copy, because the source file
            // must be free before it can be overwritten.
            using (var sqliteConn = CreateSQLiteConnection(filename, ConverterPassword))
            {
                // The source must be open before any table is read. An error here, such as a wrong
                // password, happens before the try, so there is no temporary file to clean up yet.
                sqliteConn.Open();
                // GetTempFileName creates an empty file with a unique name. Deleting it right away
                // keeps the name but frees the path, so CreateDdaDatabase can create a new
                // database file there.
                var tmpDdaFile = Path.GetTempFileName();
                // Without this delete, the empty file left by GetTempFileName would already occupy
                // the path that VistaDB is asked to create.
                File.Delete(tmpDdaFile);
                // Declared outside the try so the catch block can close the database. It stays
                // null if CreateDdaDatabase throws before returning.
                VistaDBDatabase vistaDb = null;
                // The finally block's File.Delete covers the temporary path in every outcome. The
                // catch block only closes connections and rethrows.
                try
                {
                    // Create DDA
                    vistaDb = CreateDdaDatabase(tmpDdaFile);
                    // The version is stamped on the empty database before any rows are copied. The
                    // revision is set separately after the copy loop.
                    vistaDb.UpdateFileVersion(20110721);

                    // Transfer data from tables
                    var settingId = 2;
                    // Tables is walked in array order. Every table already exists, because
                    // CreateDdaDatabase created all of them, including those that receive no rows.
                    foreach (var t in Tables)
                    {
                        // Deleted, Assertion, Cache and History set TransferData to false. They
                        // exist in the new file but stay empty, and their source tables are never
                        // queried.
                        if (!t.TransferData) continue;
                        // A fresh table object per source table, opened against the database built
                        // by CreateDdaDatabase. It is closed at the end of this iteration.
                        var table = new VistaDBTable(vistaDb, t.Name);
                        // The table must be open before Insert, PutValue and Post can be used on
                        // it.
                        table.Open();
                        // One command and one reader per table. Each is disposed before the next
                        // table starts, so only one reader is open on the connection at a time.
                        using (var command = sqliteConn.CreateCommand())
                        {
                            // The table name always comes from the static Tables array, never from
                            // the file. SELECT * returns every source column, but only the columns
                            // listed in t.Columns are copied. Extra source columns are ignored.
                            command.CommandText = string.Format("SELECT * FROM {0}", t.Name);
                            // Rows are streamed one at a time, so a large table is not loaded into
                            // memory at once.
                            using (var reader = command.ExecuteReader())
                            {
                                // Each source row produces exactly one new row. For Setting, a
                                // rejected row is created and then removed again.
                                while (reader.Read())
                                {
                                    // Starts a new row buffer. PutValue writes into this buffer,
                                    // and nothing is stored until Post. Every row must go through
                                    // Insert, then PutValue for each column, then Post, in that
                                    // order.
                                    table.Insert();
                                    // Only Setting rows can turn this false. Rows in every other
                                    // table are always kept.
                                    var keepRecord = true;
                                    // Columns are handled in the order they are declared. For
                                    // Setting this means ID is assigned before Name is tested,
                                    // which matters for the renumbering below.
                                    foreach (var c in t.Columns)
                                    {
                                        // The raw value is read by name, with DBNull mapped to
                                        // null. It is then converted to a VistaDB-friendly form
                                        // before any Setting-specific override.
                                        var val = TranslateToVistaDb(table, reader, c, GetValue(reader, c.Name));
                                        // Special handling applies only to the Setting table. All
                                        // other tables copy values as translated.
                                        if (table.TableName == "Setting")
                                        {
                                            // Source IDs for Setting are discarded and replaced
                                            // with a running counter.
                                            if (c.Name == "ID")
                                            {
                                                // The counter advances for every Setting row read,
                                                // including rows later dropped, because ID comes
                                                // before Name in the column list. Example: source
                                                // rows A (kept), B (dropped), C (kept) get IDs 2, 3
                                                // and 4. After B is deleted, the table holds IDs 2
                                                // and 4.
                                                val = settingId++;
                                            }
                                            else if (c.Name == "Name")
                                            {
                                                // The test uses the value after TranslateToVistaDb,
                                                // so it compares the string returned by Escape, not
                                                // the raw text. A null Name gives a null string,
                                                // which the list never contains, so such a row is
                                                // dropped. The match is exact and case-sensitive.
                                                if (!new [] {"ProjectID", "HomePerson", "CurrentPerson", "LatestSyncUpdate",
                                                    "PeopleCollectionFactsToShow", "SubmitterInfo", "PeCoFactTypes", "PlaceCollectionFactsToShow",
                                                    "PersonsListSortKey", "BookmarkedPeople", "AutoRINPersonEnabled", "AutoRINUnionEnabled", "Shutdown"}
                                                    .Contains((string) val))
                                                {
                                                    // Marks the row for removal after Post. This has no
                                                    // effect on other tables, because this branch is
                                                    // reached only for Setting.
                                                    keepRecord = false;
                                                    // Leaves the column loop early. The Name and every
                                                    // later column are never written for a rejected row,
                                                    // so the posted row holds only its new ID.
                                                    break;
                                                }
                                            }
                                        }
                                        // Runs for every column of kept rows, and for the ID
                                        // column of rejected Setting rows. A failure inside
                                        // PutValue is logged, not raised, so the row still gets
                                        // posted with that column unset.
                                        PutValue(table, c.Name, val);
                                    }
                                    // Commits the buffered row. A rejected Setting row is
                                    // committed too, so that it becomes the current row and
                                    // DeleteCurrentRow can remove it. Its ID number stays used.
                                    table.Post();
                                    // Deletes the row just posted. Only a Setting row whose Name
                                    // was outside the list reaches this.
                                    if (!keepRecord)
                                        table.DeleteCurrentRow();
                                }
                            }
                        }
                        // Closes the table before the next one is opened. Only one VistaDB table
                        // is open during the copy.
                        table.Close();
                    }

                    // Set revision to 1 so we would be able to register our self in the System and the upgrade flow would will work
                    vistaDb.UpdateFileRevision(1);

                    // Close
                    sqliteConn.Close();
                    // Both databases are closed before the copy. Otherwise the source file may
                    // still be held open by SQLite, and the temporary file may not be fully
                    // written by VistaDB.
                    vistaDb.Close();
                    // Overwrites the original path with the new file. This is the only step that
                    // changes filename, so any failure before it leaves the original untouched.
                    File.Copy(tmpDdaFile, filename, true);
                }
                catch (Exception)
                {
                    // vistaDb is null if CreateDdaDatabase threw before returning. The Connected
                    // check avoids closing a database that never opened or was already closed.
                    if (vistaDb != null && vistaDb.Connected)
                        vistaDb.Close();
                    // The using block would dispose the connection anyway. Closing here also
                    // releases the source file before the exception travels up.
                    if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                        sqliteConn.Close();
                    // A bare throw keeps the original exception and stack trace for the caller.
                    // The finally block still deletes the temporary file.
                    throw;
                }
                finally
                {
                    // Runs after both success and failure. After a successful copy the data
                    // already lives at filename, so the temporary file is no longer needed.
                    // File.Delete does nothing if the file does not exist, for example when
                    // database creation failed before the file was made.
                    File.Delete(tmpDdaFile);
                }
            }
        }

        /// <summary>
        /// Reads a column by name rather than by position, so the source column order does not need
        /// to match the schema order. DBNull is turned into plain null, which TranslateToVistaDb
        /// and PutValue both test for.
        /// </summary>
        private static object GetValue(SQLiteDataReader reader, string columnName)
        {
            // GetOrdinal throws if the source table has no column with this name. That exception
            // is not caught inside the copy loop, so the whole conversion fails and rethrows.
            var ordinal = reader.GetOrdinal(columnName);
            // Returning null instead of DBNull.Value lets TranslateToVistaDb apply a column
            // default and lets PutValue call SetNull.
            if (reader.IsDBNull(ordinal)) return null;
            // Returns the value in whatever .NET type the SQLite provider chose for it, such as
            // long, double, string, byte array or DateTime. TranslateToVistaDb then maps those
            // types.
            return reader.GetValue(ordinal);
        }

        /// <summary>
        /// Maps one source value to what the VistaDB column receives. The checks run top to bottom
        /// and the first match wins, so their order matters. A null value with no default stays
        /// null, and types not listed are passed through unchanged.
        /// </summary>
        private static object TranslateToVistaDb(VistaDBTable tbl, SQLiteDataReader reader, VistaDBColumnDef col, object val)
        {
            // A default is returned as declared, without further conversion. Example: a null
            // Fact.PlaceID becomes the int 0, and a null Person.Name becomes an empty string. In
            // that case the string is not passed through Escape.
            if (val == null && col.DefaultValue != null) return col.DefaultValue; // Since we use rowset operations we need to handle the default
            // The connection string asks for UTC DateTimes, so ToLocalTime shifts them into the
            // machine's time zone. Example: 12:00 UTC read on a machine at UTC+2 is stored as
            // 14:00.
            if (val is DateTime) return ((DateTime) val).ToLocalTime();
            // SQLite integers arrive as long. Convert.ToInt32 narrows them to fit the Int32
            // columns, and a value outside the Int32 range throws OverflowException. That
            // exception is raised here, outside PutValue's try, so it ends the whole conversion.
            if (val is long) return System.Convert.ToInt32(val);
            // Booleans are stored as 1 or 0 in the Int32 columns. Example: true becomes 1.
            if (val is bool) return (bool) val ? 1 : 0;
            // Guids are written as text in the Guid's default string form, 36 characters with
            // hyphens. That fits the Varchar columns of size 40, such as GUID and PersonGUID.
            if (val is Guid) return val.ToString();
            // Text headed for a Blob column, such as Note.NoteText or Publication.Xml, is stored
            // as UTF-16 bytes. Example: "ab" becomes 4 bytes. This check must come before the
            // general string case, or blob text would go through Escape and stay a string.
            if (val is string && col.Type == VistaDBType.Blob) return Encoding.Unicode.GetBytes((string) val);            
            // Every other string goes through the Escape extension before it is stored. The
            // Setting Name comparison in Convert therefore sees this escaped form.
            if (val is string) return ((string) val).Escape();
            // Anything else, such as double, int, byte array or a non-null value with a default,
            // is passed to PutObject as it is.
            return val;
        }

        /// <summary>
        /// Writes one value into the current row buffer of an open table, which must be between
        /// Insert and Post. Errors from PutObject are logged and swallowed, so one bad value leaves
        /// that column unset without stopping the row or the conversion.
        /// </summary>
        private static void PutValue(VistaDBTable tbl, string columnName, object val)
        {
            // Null cannot go through PutObject here. A missing value with no declared default is
            // written as an explicit null instead.
            if (val == null)
            {
                // Marks the column null in the current row buffer. If SetNull throws, for example
                // on a required column, that error is not caught here.
                tbl.SetNull(columnName);
                // Returns early so that PutObject is not also called with null.
                return;
            }
            // The try covers only PutObject. Type or size problems in one column are logged, and
            // the rest of the row continues.
            try
            {
                // The value has already been translated, so only the column's own type or size can
                // reject it here.
                tbl.PutObject(columnName, val);
            }
            catch (Exception exp)
            {
                // Logs the value, column, table and current row ID, then continues. The failed
                // column keeps whatever the row buffer held, and the row is still posted by
                // Convert.
                Trace.TraceError("Error putting value '{0}' into column '{1}' of table '{2}' at row {3}: {4}",
                    val, columnName, tbl.TableName, tbl.CurrentRowID(), exp.Message);
            }
        }

        /// <summary>
        /// Builds the empty target database at the given path with every table, column and index
        /// from Tables, and returns it still open for Convert. The path must not exist yet, which
        /// is why Convert deletes the file made by GetTempFileName.
        /// </summary>
        private VistaDBDatabase CreateDdaDatabase(string filename)
        {
            // The database is given Password2 with no cipher, and no extra parameters are set.
            var vistaDatabase = new VistaDBDatabase(filename)
            {
                Parameters = VDBDatabaseParam.None,
                Password = Password2,
                Cypher = CypherType.None
            };
            // Creates the physical file. The arguments are passed through as they stand.
            vistaDatabase.CreateDatabase(0, true);

            // Every entry in Tables is created, including those with TransferData set to false, so
            // the new file always has the full table set even when some tables stay empty.
            foreach (var tbl in Tables)
            {
                // Each table object is used only for creation and is closed at the end of this
                // iteration. Convert opens new objects later for the data copy.
                var vistaTable = new VistaDBTable(vistaDatabase, tbl.Name);
                // Starts a table definition. The columns must be added before CreateFinalize.
                vistaTable.CreateNew();
                // Columns are created in their declared order, which is also the order Convert
                // writes them in.
                foreach (var col in tbl.Columns)
                {
                    // Size matters only where it is set, mainly for Varchar columns. Required is
                    // true only for the ID columns and for every column of Deleted.
                    vistaTable.CreateColumn(col.Name, col.Type, col.Size, col.Required);
                }
                // Fixes the column layout. The indexes are added after this point, on columns that
                // now exist.
                vistaTable.CreateFinalize();
                // Index expressions name columns of the same table. A semicolon-separated
                // expression, such as "LinkID;LinkTableID", builds a composite index over those
                // columns in that order.
                foreach (var ix in tbl.Indexes)
                {
                    // The index name, expression and option flags come straight from the
                    // definition. The fourth argument is always false.
                    vistaTable.CreateIndex(ix.Name, ix.Expression, ix.Option, false);
                }
                // The table is closed before the next one is created. The database itself stays
                // open and is returned to Convert.
                vistaTable.Close();
            }

            // The caller takes over the database and must close it. Convert does this before
            // copying the file, or in its catch block.
            return vistaDatabase;
        }

        /// <summary>
        /// Builds an unopened SQLite connection for the given file and password. The settings tune
        /// it for a single pass of reads. Pooling is off, so Close actually releases the file,
        /// which Convert needs before it overwrites that same file.
        /// </summary>
        protected SQLiteConnection CreateSQLiteConnection(string filename, string password)
        {
            // The journal is kept in memory and syncing is off, since the source is only read.
            // DateTimeKind Utc makes DateTime values come back marked as UTC, which
            // TranslateToVistaDb relies on when it calls ToLocalTime.
            var sb = new SQLiteConnectionStringBuilder
            {
                DataSource = NextDbUtil.PrepareDataSourceFilePath(filename),
                JournalMode = SQLiteJournalModeEnum.Memory,
                SyncMode = SynchronizationModes.Off,
                Pooling = false,
                Password = password,
                DateTimeKind = DateTimeKind.Utc
            };

            // The connection is returned closed. Convert opens it and disposes it through its
            // using block.
            return new SQLiteConnection(sb.ConnectionString);
        }

        /// <summary>
        /// Runs once, before the first use of the class, and fills Tables. Both CreateDdaDatabase
        /// and Convert depend on Tables being populated first.
        /// </summary>
        static FileConverter20130101To20110721_1()
        {
            // Array order is both the order tables are created and the order they are copied.
            // Every table has an ID column with a primary unique index, except Deleted, which has
            // neither. Tables marked TransferData false are created empty. DefaultValue entries
            // replace null source values during the copy.
            Tables = new[]
            {
                new VistaDBTableDef
                {
                    // Column names below must match the source table's column names exactly,
                    // because GetValue looks each one up by name in the SELECT * result.
                    Name = "Category",
                    Columns = new[]
                    {
                        new VistaDBColumnDef {Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef {Name = "Name", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef {Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef {Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Category_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Category_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "FactType",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "ShortName", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "Abbreviation", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "FactCategory", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "FactClass", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Tag", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "SentenceFormat", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = "" },
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "FactType_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "FactType_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Place",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 475},
                        new VistaDBColumnDef { Name = "DisplayName", Type = VistaDBType.Varchar, Size = 512, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Place_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Place_Name_IDX", Expression = "Name", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Place_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Fact",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "LinkID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkTableID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "FactTypeID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Preferred", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Date", Type = VistaDBType.Varchar, Size = 255},
                        new VistaDBColumnDef { Name = "PlaceID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "Text", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "MediaLinkedCounts", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "SourceLinkedCounts", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "Status", Type = VistaDBType.Varchar, Size = 255}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Fact_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Fact_Composite_IDX", Expression = "LinkID;LinkTableID;Preferred;FactTypeID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Fact_Composite_Type_IDX", Expression = "LinkID;LinkTableID;FactTypeID;Preferred", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Fact_PlaceID_IDX", Expression = "PlaceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Fact_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "HistoryList",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "ObjectID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "ActionDescription", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "HistoryDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "ObjectType", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "HistoryList_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "HistoryList_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "MediaFile",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "FileName", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "FileCaption", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "FileDescription", Type = VistaDBType.Varchar, Size = 10001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "FileDate", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "Thumbnail", Type = VistaDBType.Blob},
                        new VistaDBColumnDef { Name = "ModifiedTime", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "GUID", Type = VistaDBType.Varchar, Size = 40},
                        new VistaDBColumnDef { Name = "PID", Type = VistaDBType.Varchar, Size = 250},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "IsPrivate", Type = VistaDBType.Int32}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "MediaFile_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "MediaFile_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "FileCategoryRel",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "MediaFileID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CategoryID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "FileCategoryRel_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "FileCategoryRel_CategoryID_IDX", Expression = "CategoryID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "FileCategoryRel_MediaFileID_Type_IDX", Expression = "MediaFileID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "FileCategoryRel_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "MediaLink",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "LinkID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkTableID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "MediaFileID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "FileOrder", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "MediaLink_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "MediaLink_Composite_IDX", Expression = "LinkID;LinkTableID;MediaFileID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "MediaLink_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Note",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "LinkID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkTableID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Category", Type = VistaDBType.Varchar, Size = 1001, DefaultValue="0"},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "ModifyDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "NoteText", Type = VistaDBType.Blob}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Note_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Note_Composite_IDX", Expression = "LinkID;LinkTableID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Note_ModifyDate_IDX", Expression = "ModifyDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Person",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "PersonGUID", Type = VistaDBType.Varchar, Size = 40},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 475, DefaultValue =""},
                        new VistaDBColumnDef { Name = "LastNameFirst", Type = VistaDBType.Varchar, Size = 475, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "NameFactID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "Sex", Type = VistaDBType.Varchar, Size = 10, DefaultValue = "0"},
                        new VistaDBColumnDef { Name = "SexFactID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "BirthDate", Type = VistaDBType.Varchar, Size = 255},
                        new VistaDBColumnDef { Name = "BirthPlace", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "BirthPlaceID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "BirthFactID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "DeathDate", Type = VistaDBType.Varchar, Size = 255},
                        new VistaDBColumnDef { Name = "DeathPlace", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "DeathPlaceID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "DeathFactID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "MarriageDate", Type = VistaDBType.Varchar, Size = 255},
                        new VistaDBColumnDef { Name = "MarriagePlace", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "MarriagePlaceID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "MarriageFactID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "PreferredRelID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "PreferredChildRelID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "PreferredMediaFileID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "MediaLinkedCounts", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkedCounts", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Person_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_BirthFactID_IDX", Expression = "BirthFactID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_BirthPlaceID_IDX", Expression = "BirthPlaceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_DeathFactID_IDX", Expression = "DeathFactID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_DeathPlaceID_IDX", Expression = "DeathPlaceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_LastNameFirst_IDX", Expression = "LastNameFirst", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_MarriageFactID_IDX", Expression = "MarriageFactID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_MarriagePlaceID_IDX", Expression = "MarriagePlaceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_NameFactID_IDX", Expression = "NameFactID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_Name_IDX", Expression = "Name", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_PreferredChildRelID_IDX", Expression = "PreferredChildRelID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_PreferredRelID_IDX", Expression = "PreferredRelID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_SexFactID_IDX", Expression = "SexFactID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Person_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Relationship",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Person1ID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "Person2ID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "RelType", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Status", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Nature", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Order1", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Order2", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Relationship_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Relationship_Person1ID_IDX", Expression = "Person1ID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Relationship_Person2ID_IDX", Expression = "Person2ID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Relationship_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "ChildRelationship",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "PersonID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "RelationshipID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Nature1", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Nature2", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "ChildOrder", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Preferred", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "ChildRelationship_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "ChildRelationship_PersonID_IDX", Expression = "PersonID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "ChildRelationship_RelationshipID_IDX", Expression = "RelationshipID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "ChildRelationship_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Publication",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Category", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Type", Type = VistaDBType.Varchar, Size = 100},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "Attributes", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Context", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Size", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Xml", Type = VistaDBType.Blob},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "ModifyDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Publication_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Publication_Type_IDX", Expression = "Type", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Publication_ModifyDate_IDX", Expression = "ModifyDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Repository",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "Contact", Type = VistaDBType.Varchar, Size = 1001, DefaultValue =""},
                        new VistaDBColumnDef { Name = "Address", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "Phone", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "Email", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Repository_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Repository_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "MasterSource",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Title", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "Author", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "PublisherName", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "PublisherLocation", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "PublishDate", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "RepositoryID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "CallNumber", Type = VistaDBType.Varchar, Size = 1001, DefaultValue = ""},
                        new VistaDBColumnDef { Name = "Comments", Type = VistaDBType.Blob},
                        new VistaDBColumnDef { Name = "PID", Type = VistaDBType.Varchar, Size = 250},
                        new VistaDBColumnDef { Name = "SourceType", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "TemplateData", Type = VistaDBType.Blob},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "MasterSource_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "MasterSource_RepositoryID_IDX", Expression = "RepositoryID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "MasterSource_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Source",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "MasterSourceID", Type = VistaDBType.Int32, DefaultValue = 0},
                        new VistaDBColumnDef { Name = "PageNumber", Type = VistaDBType.Varchar, Size = 10001},
                        new VistaDBColumnDef { Name = "Comment", Type = VistaDBType.Blob},
                        new VistaDBColumnDef { Name = "IncludeComment", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Footnote", Type = VistaDBType.Varchar, Size = 10001},
                        new VistaDBColumnDef { Name = "Abbreviated", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "MediaLinkedCounts", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "PID", Type = VistaDBType.Varchar, Size = 250},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Source_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Source_MasterSourceID_IDX", Expression = "MasterSourceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Source_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "SourceLink",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "LinkID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkTableID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "SourceID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "IsSource", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Stars", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CalcFlags", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Calculated", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Justification", Type = VistaDBType.Blob},
                        new VistaDBColumnDef { Name = "ExternalID", Type = VistaDBType.Varchar, Size = 250},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "SourceLink_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "SourceLink_Composite_IDX", Expression = "LinkID;LinkTableID;SourceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "SourceLink_SourceID_IDX", Expression = "SourceID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "SourceLink_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Setting",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "StringValue", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Setting_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Setting_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Task",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "LinkID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkTableID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Category", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "TaskPriority", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "DueDate", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Complete", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "SystemTask", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "TaskText", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Task_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Task_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "TaskCategory",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "TaskCategory_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "TaskCategory_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "TaskCategoryRel",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "TaskID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "TaskCategoryID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "TaskCategoryRel_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "TaskCategoryRel_TaskCategoryID_IDX", Expression = "TaskCategoryID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "TaskCategoryRel_TaskID_IDX", Expression = "TaskID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "TaskCategoryRel_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default}
                    }
                },
                new VistaDBTableDef
                {
                    Name = "WebLink",
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "LinkID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkTableID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Title", Type = VistaDBType.Varchar, Size = 255},
                        new VistaDBColumnDef { Name = "Url", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "CreateDate", Type = VistaDBType.DateTime},
                        new VistaDBColumnDef { Name = "UpdateDate", Type = VistaDBType.DateTime}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "WebLink_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "WebLink_Composite_IDX", Expression = "LinkID;LinkTableID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "WebLink_UpdateDate_IDX", Expression = "UpdateDate", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Deleted",
                    TransferData = false,
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ItemID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "TableID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "DeleteDate", Type = VistaDBType.DateTime, Required = true}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Deleted_DeleteDate_IDX", Expression = "DeleteDate", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Deleted_ItemID_IDX", Expression = "ItemID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Deleted_PK_IDX", Expression = "ItemID;TableID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Deleted_TableID_IDX", Expression = "TableID", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Assertion",
                    TransferData = false,
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "FactID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Date1", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "Date2", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "PlaceID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "AssertionText", Type = VistaDBType.Varchar, Size = 1001},
                        new VistaDBColumnDef { Name = "Private", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "AssertionOrder", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "LinkedCounts", Type = VistaDBType.Int32}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Assertion_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Assertion_FactID_IDX", Expression = "FactID", Option = VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Assertion_PlaceID_IDX", Expression = "PlaceID", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "Cache",
                    TransferData = false,
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "Name", Type = VistaDBType.Varchar, Size = 32},
                        new VistaDBColumnDef { Name = "Value", Type = VistaDBType.Blob}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "Cache_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "Cache_Name_IDX", Expression = "Name", Option = VDBIndexOption.Default},
                    }
                },
                new VistaDBTableDef
                {
                    Name = "History",
                    TransferData = false,
                    Columns = new[]
                    {
                        new VistaDBColumnDef { Name = "ID", Type = VistaDBType.Int32, Required = true},
                        new VistaDBColumnDef { Name = "HistoryDate", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "OwnerObjectType", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "OwnerObjectID", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "ActionType", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "ObjectType", Type = VistaDBType.Int32},
                        new VistaDBColumnDef { Name = "ObjectID", Type = VistaDBType.Int32}
                    },
                    Indexes = new[]
                    {
                        new VistaDBIndexDef {Name = "History_ID_IDX", Expression = "ID", Option = VDBIndexOption.Primary | VDBIndexOption.Unique | VDBIndexOption.Default},
                        new VistaDBIndexDef {Name = "History_HistoryDate_IDX", Expression = "HistoryDate", Option = VDBIndexOption.Default},
                    }
                },
            };
        }
    }
}
