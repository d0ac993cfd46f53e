/*
 * Converts a VistaDB 3 database, opened through its direct data access layer, into a newer Windows
 * file by reading its schema and copying its rows. A subclass opens the source with OpenDatabase,
 * builds the schema pair with LoadDatabaseStructure, then calls ConvertToWin. ConvertToWin writes
 * the rows through a migration reader into the destination file and runs a finishing step chosen
 * from the target descriptor. The three protected fields carry this shared state between calls, so
 * the source must stay open and both structures must be loaded before ConvertToWin runs;
 * CloseDatabase releases the source afterwards.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Text;
using VELBELIO.Data.NextDB.Converters;
using VistaDB;
using VistaDB.DDA;
using VistaDB.Provider;
using VDB3DBStructure;


namespace VELBELIO.Data.DB.DDA
{
    public abstract class Dda3FileConverter : FileConverter
    {
        #region Protected methods

        protected void OpenDatabase(string name, string password)
        {
            // Exclusive read/write mode keeps other connections off the source file while it is
            // read; the handle lands in _dataBase, which every other method in this class reads.
            _dataBase = VistaDBEngine.Connections.OpenDDA().OpenDatabase(name, VistaDBDatabaseOpenMode.ExclusiveReadWrite, password);
        }

        protected void CloseDatabase()
        {
            // Does nothing when OpenDatabase was never called, since _dataBase is then null; the
            // field still holds the closed handle afterwards.
            _dataBase?.Close();
        }

        protected void LoadDatabaseStructure()
        {
            _sourceDBStruct = GetDatabaseStructure();

            // The destination structure is derived from the source one and stays null when there
            // was no open database to read; ConvertToWin pairs the two by table position, so table
            // i in one must describe table i in the other.
            _destinationDBStruct = _sourceDBStruct?.Convert(1, 1033);
        }

        protected void ConvertToWin(FileDescriptor target, string destFilename, string password)
        {
            long totalRowCount = 0;
            long currentRowTotal = 0;
            // One slot per table; rowCounts gets the number of rows copied, or -1 when the table
            // could not be opened or its copy threw, and stays 0 for skipped tables.
            var rowCounts = new long[_destinationDBStruct?.TableCount ?? 0];
            var tableRowCount = new long[_destinationDBStruct?.TableCount ?? 0];

            var fileVersion = GetFileVersion();


            // This loop dereferences _destinationDBStruct directly, so LoadDatabaseStructure must
            // have produced a structure before this method is called.
            for (int i = 0, l = _destinationDBStruct.TableCount; i < l; i++)
            {
                string tableName = _sourceDBStruct[i].TableName;

                // Row counts come from the open source tables, looked up by source name, and are
                // summed into the grand total.
                tableRowCount[i] = GetTableRowCount(tableName);

                totalRowCount += tableRowCount[i];
            }

            // Two percent of all rows, using integer division: 5,000 rows give 10,000 / 100 = 100,
            // and fewer than 50 rows give 0.
            long stepSize = (totalRowCount * 2) / 100;

            // The reader opens the destination file, and the updater is built over that same
            // reader, so the finishing steps below act on the file the rows went into.
            IMigrationDatabaseReader reader = new VistaDB20.DataReader.VistaDB20Reader(destFilename, 0, null);

            reader.OpenDatabase();

            var dataUpdater = new VistaDB20.DataReader.VistaDB20DataUpdater(reader as VistaDB20.DataReader.VistaDB20Reader);

            for (int i = 0, l = _destinationDBStruct.TableCount; i < l; i++)
            {
                try
                {
                    string tableName = _destinationDBStruct[i].TableName;

                    // Tables named Cache or Deleted, in any letter case, are not copied, and their
                    // rowCounts entry stays 0.
                    if (!tableName.Equals("Cache", StringComparison.CurrentCultureIgnoreCase) &&
                        !tableName.Equals("Deleted", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IMigrationTableReader tableReader = reader.OpenTable(tableName);
                        if (tableReader != null)
                            try
                            {
                                // currentRowTotal is passed by reference so the running total
                                // keeps growing across tables.
                                rowCounts[i] = copyTableRows(totalRowCount, ref currentRowTotal, stepSize, tableReader, i);
                            }
                            finally
                            {
                                // The table reader is closed even when copying throws, before the
                                // outer catch marks the table and rethrows.
                                tableReader.Close();
                            }
                        else
                            rowCounts[i] = -1;
                    }
                }
                catch (Exception)
                {
                    // The table is marked as failed and the exception propagates, so later tables
                    // are not copied and the finishing steps below do not run.
                    rowCounts[i] = -1;
                    throw;
                }
            }

            //write indexes and finish with the conversion

            if (target.FileVersion == 20100406)
            {
                // Only targets 20100406 and 20110721 get a finishing step, and only 20100406 also
                // rebuilds indexes after its conversion; any other target version goes straight to
                // closing and packing.
                dataUpdater.Mac1ToWin2011();
                dataUpdater.UpdateIndexes();
            }
            else if (target.FileVersion == 20110721)
                dataUpdater.Mac2ToWin2012();

            // The reader is closed before packing, so PackDatabase works on a file that the reader
            // no longer holds open.
            reader.CloseDatabase();

            dataUpdater.PackDatabase(destFilename, password, null);
        }

        private long copyTableRows(long totalRowCount, ref long currentRowTotal, long stepSize, IMigrationTableReader tableReader, int tableIndex)
        {
            // The source table is found by position in the source structure, matching the
            // destination table whose reader was passed in.
            string migratedTableName = _sourceDBStruct[tableIndex].TableName;

            IVistaDBTable sourceTable = _dataBase.OpenTable(migratedTableName, true, true);

            //Goto to first and ensure we're at the top:
            sourceTable.First();

            // An empty table is closed at once; GetRecord treats a closed table as the end of
            // data, so the loop below exits on its first call with a count of 0.
            if (sourceTable.EndOfTable)
                sourceTable.Close();

            long rowCount = 0L;
            try
            {
                // Each pass copies one row; GetRecord closes the table after the last row, and its
                // next call returns null to end the loop.
                while (true)
                {
                    object[] record = GetRecord(sourceTable, _destinationDBStruct[tableIndex]);

                    if (record == null)
                        break;

                    tableReader.WriteRecord(record);

                    ++rowCount;
                    ++currentRowTotal;
                }
            }
            finally
            {
                // Close also runs when a write throws; on the normal path the table was already
                // closed by GetRecord or by the empty-table check.
                sourceTable.Close();
            }
            return rowCount;
        }

        private object[] GetRecord(IVistaDBTable dbTable, TableStructure tblStructure)
        {
            // A closed table means every row has been read.
            if (dbTable.IsClosed)
                return null;

            // The record holds only the columns marked Checked in the destination structure, in
            // column order; with columns A, B and C and only B unchecked, the record is [A, C].
            object[] record = new object[tblStructure.Columns.CheckedCount];

            int dataIndex = 0;
            // Columns are counted from the source row and looked up at the same positions in the
            // destination structure, so both must list their columns in the same order.
            for (int i = 0, l = dbTable.CurrentRow.Count; i < l; i++)
            {
                if (tblStructure.Columns[i].Checked)
                {
                    record[dataIndex++] = dbTable.Get(i).Value;
                }
            }
            // The cursor moves on after reading, and reaching the end closes the table so the next
            // call reports the end by returning null.
            dbTable.Next();

            if (dbTable.EndOfTable)
                dbTable.Close();

            return record;
        }

        private FileDescriptor GetFileVersion()
        {
            int fileRevision = -1;
            int fileVersion = 0;
            // Each value is read from the third column (index 2) of the last Setting row that
            // matches the name filter.
            var table = _dataBase.OpenTable("Setting", true, false);

            table.SetFilter("Name = 'FileVersion'", true);

            table.Last();

            string fileVersionText = table.Get(2).ToString();

            table.ResetFilter();

            table.SetFilter("Name = 'FileRevision'", true);

            table.Last();

            // A version that is not a whole number becomes -1.
            if (!int.TryParse(fileVersionText, out fileVersion))
                fileVersion = -1;

            var fileRevisionText = table.Get(2).ToString();
            // The revision is parsed only when its text differs from the version text; when the
            // two texts are equal, or parsing fails, the revision stays -1.
            if (!(fileRevisionText == fileVersionText) && !int.TryParse(fileRevisionText, out fileRevision))
                fileRevision = -1;

            table.ResetFilter();
            table.Close();

            return new FileDescriptor(fileVersion, fileRevision, 1);
        }

        private DatabaseStructure GetDatabaseStructure()
        {
            // A null or closed database yields null, which LoadDatabaseStructure passes on as a
            // null destination too.
            if (_dataBase?.IsClosed ?? true)
                return null;

            int lcid = _dataBase.Culture.LCID;

            bool caseSensitive = _dataBase.CaseSensitive;

            string description = _dataBase.Description;

            int pageSize = _dataBase.PageSize;

            ArrayList tables = _dataBase.EnumTables();

            // There is one table structure per enumerated table, kept in the order EnumTables
            // returns them; that order is the table index ConvertToWin uses.
            TableStructure[] tableStructures = new TableStructure[tables.Count];

            for (int i = 0, l = tables.Count; i < l; i++)
            {
                tableStructures[i] = getTableStructure(tables[i].ToString());
            }

            ViewStructure[] viewStructures = getViewStructures();

            return new DatabaseStructure(tableStructures, viewStructures, lcid, caseSensitive, description, pageSize);
        }

        private long GetTableRowCount(string tblName)
        {
            using (var sourceTable = _dataBase.OpenTable(tblName, true, true))
            {
                return sourceTable.RowCount;
            }
        }

        private ViewStructure[] getViewStructures()
        {
            VDB3DBStructure.ViewStructure[] viewStructureAr = null;
            // The provider connection wraps the already open DDA database so the views can be read
            // with a SQL query.
            using (var sourceConnection = new VistaDBConnection(_dataBase))
            {
                using (var dataAdapter = new VistaDBDataAdapter("SELECT * FROM GetViews()", sourceConnection))
                {
                    using (var dataTable = new DataTable())
                    {
                        dataAdapter.Fill(dataTable);

                        viewStructureAr = new VDB3DBStructure.ViewStructure[dataTable.Rows.Count];

                        int i = 0;
                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            // The first two result columns become the view's first two arguments,
                            // and the third is always empty.
                            viewStructureAr[i] = new VDB3DBStructure.ViewStructure(dataRow[0].ToString(), dataRow[1].ToString(), string.Empty);

                            ++i;
                        }

                        return viewStructureAr;
                    }
                }
            }
        }

        private TableStructure getTableStructure(string tableName)
        {
            IVistaDBTableSchema schema = _dataBase.TableSchema(tableName);


            int i;

            int count = schema.ColumnCount;

            var columnStructureArray = new ColumnStructure[count];

            ArrayList columnList = new ArrayList();

            // columnList keeps column names by schema position, so index key columns, which refer
            // to columns by position, can be named later.
            for (i = 0; i < count; i++)
            {
                var columnName = schema[i].Name;

                columnList.Add(columnName);

                // Identity and default information are looked up by column name; either may be
                // absent for a given column.
                var id = schema.Identities[columnName];

                var defVal = schema.Defaults[columnName];

                columnStructureArray[i] = getColumnStructure(schema[i], id, defVal);
            }

            int fkCount = 0;

            foreach (IVistaDBIndexInformation info in schema.Indexes)
            {
                if (info.FKConstraint)
                    ++fkCount;
            }

            // Indexes created for foreign-key constraints are counted first so the array holds
            // only the other indexes; for 5 indexes of which 2 are foreign-key ones, the array has
            // 3 slots.
            var indexStructureArray = new IndexStructure[schema.Indexes.Count - fkCount];

            i = 0;
            foreach (IVistaDBIndexInformation info in schema.Indexes.Values)
            {
                if (info.FKConstraint)
                    continue;
                indexStructureArray[i] = getIndexStructure(info, columnList);
                ++i;
            }

            var constraintStructureArray = new ConstraintStructure[schema.Constraints.Count];

            i = 0;
            foreach (IVistaDBConstraintInformation info in schema.Constraints.Values)
            {
                constraintStructureArray[i] = getConstraintStructure(info);
                ++i;
            }

            var keyStructureArray = new ForeignKeyStructure[schema.ForeignKeys.Count];

            i = 0;
            foreach (IVistaDBRelationshipInformation info in schema.ForeignKeys.Values)
            {
                IVistaDBIndexInformation primaryIndex = null;

                // The referenced table's primary index supplies the primary-key column list, so
                // this code relies on that table having a primary index.
                var pkSchema = _dataBase.TableSchema(info.PrimaryTable);

                StringBuilder sb = new StringBuilder();

                foreach (IVistaDBIndexInformation index in pkSchema.Indexes)
                {
                    if (index.Primary)
                    {
                        primaryIndex = index;

                        break;
                    }
                }

                // Builds "[c1],[c2]," from the key columns, then drops the trailing comma, so a
                // key on ID gives "[ID]".
                foreach (IVistaDBKeyColumn c in primaryIndex.KeyStructure)
                {
                    sb.Append('[');
                    sb.Append(pkSchema[c.RowIndex].Name);
                    sb.Append(']');
                    sb.Append(',');
                }

                sb.Remove(sb.Length - 1, 1);

                keyStructureArray[i] = getForeignKeyStructure(info, sb.ToString());
                ++i;
            }
            return new TableStructure(columnStructureArray, indexStructureArray, keyStructureArray, constraintStructureArray, tableName,
                schema.Description);
        }

        private ForeignKeyStructure getForeignKeyStructure(IVistaDBRelationshipInformation info, string primaryKey)
        {
            // ForeignKey holds column names separated by semicolons; "A;B" becomes "[A],[B]," and
            // the final comma is cut, giving "[A],[B]".
            string[] keyColumns = info.ForeignKey.Split(';');
            StringBuilder sb = new StringBuilder();

            foreach (string keyColumn in keyColumns)
            {
                sb.Append('[');
                sb.Append(keyColumn);
                sb.Append(']');
                sb.Append(',');
            }

            if (sb.Length > 2)
                sb.Remove(sb.Length - 1, 1);

            return new ForeignKeyStructure(info.Name, info.PrimaryTable, info.ForeignTable, primaryKey, sb.ToString(),
                info.Description, (int)info.UpdateIntegrity, (int)info.DeleteIntegrity);
        }

        private ConstraintStructure getConstraintStructure(IVistaDBConstraintInformation info)
        {
            return new ConstraintStructure(info.Name, info.Expression, info.Description,
                info.AffectsUpdate, info.AffectsDelete, info.AffectsInsertion);
        }

        private IndexStructure getIndexStructure(IVistaDBIndexInformation info, ArrayList list)
        {
            var sb = new StringBuilder();

            // Each key column is written as "[Name] ", plus "DESC " when it is descending, then a
            // comma; names come from the list by the key column's position.
            foreach (IVistaDBKeyColumn c in info.KeyStructure)
            {
                sb.Append('[');
                sb.Append(list[c.RowIndex].ToString());
                sb.Append(']');
                sb.Append(' ');

                if (c.Descending)
                {
                    sb.Append("DESC");
                    sb.Append(' ');
                }

                sb.Append(',');
            }

            // Removing the last two characters drops the final space and comma: "[ID] ," becomes
            // "[ID]" and "[Date] DESC ," becomes "[Date] DESC".
            sb.Remove(sb.Length - 2, 2);

            return null;
        }

        private ColumnStructure getColumnStructure(IVistaDBColumnAttributes attribs, IVistaDBIdentityInformation idInfo, IVistaDBDefaultValueInformation valInfo)
        {
            bool identity = false;

            string expr = null;

            string desc = null;

            bool useInUpdt = false;

            string seedVal = null;

            string stepExpr = null;

            // Identity information takes precedence: a column with an identity never gets its
            // default expression, description or update flag copied.
            if (idInfo != null)
            {
                identity = true;

                stepExpr = idInfo.StepExpression;

                seedVal = idInfo.SeedValue;
            }
            else if (valInfo != null)
            {
                expr = valInfo.Expression;

                desc = valInfo.Description;

                useInUpdt = valInfo.UseInUpdate;
            }

            return new ColumnStructure(attribs.Name, attribs.Caption, (int)attribs.Type, attribs.MaxLength, attribs.CodePage, identity,
                seedVal, stepExpr, expr, desc, useInUpdt, attribs.AllowNull, attribs.Description, attribs.ReadOnly, false, attribs.Encrypted, false);
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// The source database handle shared by every method here; OpenDatabase sets it and it
        /// stays in use until CloseDatabase.
        /// </summary>
        protected IVistaDBDatabase _dataBase;

        /// <summary>
        /// The destination schema built by LoadDatabaseStructure; its Checked column marks decide
        /// which values GetRecord copies.
        /// </summary>
        protected VDB3DBStructure.DatabaseStructure _destinationDBStruct;

        /// <summary>
        /// The schema read from the source database; table positions here match those in
        /// _destinationDBStruct.
        /// </summary>
        protected VDB3DBStructure.DatabaseStructure _sourceDBStruct;

        #endregion
    }
}
