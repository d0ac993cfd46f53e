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
            _dataBase = VistaDBEngine.Connections.OpenDDA().OpenDatabase(name, VistaDBDatabaseOpenMode.ExclusiveReadWrite, password);
        }

        protected void CloseDatabase()
        {
            _dataBase?.Close();
        }

        protected void LoadDatabaseStructure()
        {
            _sourceDBStruct = GetDatabaseStructure();

            _destinationDBStruct = _sourceDBStruct?.Convert(1, 1033);
        }

        protected void ConvertToWin(FileDescriptor target, string destFilename, string password)
        {
            long totalRowCount = 0;
            long currentRowTotal = 0;
            var rowCounts = new long[_destinationDBStruct?.TableCount ?? 0];
            var tableRowCount = new long[_destinationDBStruct?.TableCount ?? 0];

            var fileVersion = GetFileVersion();


            for (int i = 0, l = _destinationDBStruct.TableCount; i < l; i++)
            {
                string tableName = string.Empty;
                tableName = _sourceDBStruct[i].TableName;

                tableRowCount[i] = GetTableRowCount(tableName);

                totalRowCount += tableRowCount[i];
            }

            long stepSize = (totalRowCount * 2) / 100;

            IMigrationDatabaseReader reader = new VistaDB20.DataReader.VistaDB20Reader(destFilename, 0, null);

            reader.OpenDatabase();

            var dataUpdater = new VistaDB20.DataReader.VistaDB20DataUpdater((object)reader as VistaDB20.DataReader.VistaDB20Reader);

            for (int i = 0, l = _destinationDBStruct.TableCount; i < l; i++)
            {
                try
                {
                    string tableName = _destinationDBStruct[i].TableName;

                    if (!tableName.Equals("Cache", StringComparison.CurrentCultureIgnoreCase) &&
                        !tableName.Equals("Deleted", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IMigrationTableReader tableReader = reader.OpenTable(tableName);
                        if (tableReader != null)
                            try
                            {
                                rowCounts[i] = getValues(totalRowCount, ref currentRowTotal, stepSize, tableReader, i);
                            }
                            finally
                            {
                                tableReader.Close();
                            }
                        else
                            rowCounts[i] = -1;
                    }
                }
                catch (Exception)
                {
                    rowCounts[i] = -1;
                    throw;
                }
            }

            //write indexes and finish with the conversion

            if (target.FileVersion == 20100406)
            {
                dataUpdater.Mac1ToWin2011();
                dataUpdater.UpdateIndexes();
            }
            else if (target.FileVersion == 20110721)
                dataUpdater.Mac2ToWin2012();

            reader.CloseDatabase();

            dataUpdater.PackDatabase(destFilename, password, null);
            dataUpdater = null;
        }

        private long getValues(long num1, ref long num2, long num3, IMigrationTableReader tableReader, int num4)
        {
            string migratedTableName;
            migratedTableName = migratedTableName = _sourceDBStruct[num4].TableName;

            IVistaDBTable sourceTable = _dataBase.OpenTable(migratedTableName, true, true);

            //Goto to first and ensure we're at the top:
            sourceTable.First();

            if (sourceTable.EndOfTable)
                sourceTable.Close();

            long num5 = 0L;
            try
            {
                while (true)
                {
                    object[] objArray = GetRecord(sourceTable, _destinationDBStruct[num4]);

                    if (objArray == null)
                        break;

                    tableReader.WriteRecord(objArray);

                    ++num5;
                    ++num2;
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                sourceTable.Close();
            }
            return num5;
        }

        private object[] GetRecord(IVistaDBTable dbTable, TableStructure tblStructure)
        {
            if (dbTable.IsClosed)
                return null;

            object[] record = new object[tblStructure.Columns.CheckedCount];

            int dataIndex = 0;
            for (int i = 0, l = dbTable.CurrentRow.Count; i < l; i++)
            {
                if (tblStructure.Columns[i].Checked)
                {
                    object obj = dbTable.Get(i).Value;
                    record[dataIndex++] = obj;
                }
            }
            dbTable.Next();

            if (dbTable.EndOfTable)
                dbTable.Close();

            return record;
        }

        private FileDescriptor GetFileVersion()
        {
            int fileRevision = -1;
            int lFileVersion = 0;
            var table = _dataBase.OpenTable("Setting", true, false);

            table.SetFilter("Name = 'FileVersion'", true);

            table.Last();

            string sFileVersion = table.Get(2).ToString();

            table.ResetFilter();

            table.SetFilter("Name = 'FileRevision'", true);

            table.Last();

            if (!int.TryParse(sFileVersion, out lFileVersion))
                lFileVersion = -1;

            var fRev = table.Get(2).ToString();
            if (!(fRev == sFileVersion) && !int.TryParse(fRev, out fileRevision))
                fileRevision = -1;

            table.ResetFilter();
            table.Close();

            return new FileDescriptor(lFileVersion, fileRevision, 1);
        }

        private DatabaseStructure GetDatabaseStructure()
        {
            if (_dataBase?.IsClosed ?? true)
                return null;

            ArrayList tables = new ArrayList();

            TableStructure[] tableStructures = null;

            ViewStructure[] viewStructures = null;

            int lcid = _dataBase.Culture.LCID;

            bool caseSensitive = _dataBase.CaseSensitive;

            string description = _dataBase.Description;

            int pageSize = _dataBase.PageSize;

            tables = _dataBase.EnumTables();

            tableStructures = new TableStructure[tables.Count];

            for (int i = 0, l = tables.Count; i < l; i++)
            {
                tableStructures[i] = getTables(tables[i].ToString());
            }

            viewStructures = getViews();

            return new DatabaseStructure(tableStructures, viewStructures, lcid, caseSensitive, description, pageSize);
        }

        private long GetTableRowCount(string tblName)
        {
            using (var sourceTable = _dataBase.OpenTable(tblName, true, true))
            {
                return sourceTable.RowCount;
            }
        }

        private ViewStructure[] getViews()
        {
            VDB3DBStructure.ViewStructure[] viewStructureAr = null;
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
                            viewStructureAr[i] = new VDB3DBStructure.ViewStructure(dataRow[0].ToString(), dataRow[1].ToString(), string.Empty);

                            ++i;
                        }

                        return viewStructureAr;
                    }
                }
            }
        }

        private TableStructure getTables(string tableName)
        {
            IVistaDBTableSchema schema = null;

            schema = _dataBase.TableSchema(tableName);


            int i;

            int count = schema.ColumnCount;

            var columnStructureArray = new ColumnStructure[count];

            ArrayList columnList = new ArrayList();

            for (i = 0; i < count; i++)
            {
                var columnName = schema[i].Name;

                columnList.Add(columnName);

                var id = schema.Identities[columnName];

                var defVal = schema.Defaults[columnName];

                columnStructureArray[i] = getColumns(schema[i], id, defVal);
            }

            int fkCount = 0;

            foreach (IVistaDBIndexInformation info in schema.Indexes)
            {
                if (info.FKConstraint)
                    ++fkCount;
            }

            var indexStructureArray = new IndexStructure[schema.Indexes.Count - fkCount];

            i = 0;
            foreach (IVistaDBIndexInformation info in schema.Indexes.Values)
            {
                if (info.FKConstraint)
                    continue;
                indexStructureArray[i] = getIndexes(info, columnList);
                ++i;
            }

            var constraintStructureArray = new ConstraintStructure[schema.Constraints.Count];

            i = 0;
            foreach (IVistaDBConstraintInformation info in schema.Constraints.Values)
            {
                constraintStructureArray[i] = getConstraints(info);
                ++i;
            }

            var keyStructureArray = new ForeignKeyStructure[schema.ForeignKeys.Count];

            i = 0;
            foreach (IVistaDBRelationshipInformation info in schema.ForeignKeys.Values)
            {
                IVistaDBIndexInformation fi = null;

                var pkSchema = _dataBase.TableSchema(info.PrimaryTable);

                StringBuilder sb = new StringBuilder();

                foreach (IVistaDBIndexInformation i1 in pkSchema.Indexes)
                {
                    if (i1.Primary)
                    {
                        fi = i1;

                        break;
                    }
                }

                foreach (IVistaDBKeyColumn c in fi.KeyStructure)
                {
                    sb.Append('[');
                    sb.Append(pkSchema[c.RowIndex].Name);
                    sb.Append(']');
                    sb.Append(',');
                }

                sb.Remove(sb.Length - 1, 1);

                keyStructureArray[i] = getForeignKeys(info, sb.ToString());
                ++i;
            }
            return new TableStructure(columnStructureArray, indexStructureArray, keyStructureArray, constraintStructureArray, tableName,
                schema.Description);
        }

        private ForeignKeyStructure getForeignKeys(IVistaDBRelationshipInformation info, string nameOfKey)
        {
            string[] triggerNames = info.ForeignKey.Split(';');
            StringBuilder sb = new StringBuilder();

            foreach (string triggerName in triggerNames)
            {
                sb.Append('[');
                sb.Append(triggerName);
                sb.Append(']');
                sb.Append(',');
            }

            if (sb.Length > 2)
                sb.Remove(sb.Length - 1, 1);

            return new ForeignKeyStructure(info.Name, info.PrimaryTable, info.ForeignTable, nameOfKey, sb.ToString(),
                info.Description, (int)info.UpdateIntegrity, (int)info.DeleteIntegrity);
        }

        private ConstraintStructure getConstraints(IVistaDBConstraintInformation info)
        {
            return new ConstraintStructure(info.Name, info.Expression, info.Description,
                info.AffectsUpdate, info.AffectsDelete, info.AffectsInsertion);
        }

        private IndexStructure getIndexes(IVistaDBIndexInformation info, ArrayList list)
        {
            var sb = new StringBuilder();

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

            sb.Remove(sb.Length - 2, 2);

            return null;
        }

        private ColumnStructure getColumns(IVistaDBColumnAttributes attribs, IVistaDBIdentityInformation idInfo, IVistaDBDefaultValueInformation valInfo)
        {
            bool identity = false;

            string expr = null;

            string desc = null;

            bool useInUpdt = false;

            string seedVal = null;

            string stepExpr = null;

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

        protected IVistaDBDatabase _dataBase;

        protected VDB3DBStructure.DatabaseStructure _destinationDBStruct;

        protected VDB3DBStructure.DatabaseStructure _sourceDBStruct;

        #endregion
    }
}
