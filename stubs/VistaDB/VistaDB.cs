// Stand-in for the VistaDB 2 engine API (namespace VistaDB), written from the converters' calls.
// VistaDB is a commercial embedded database that no package registry serves. This stand-in keeps a
// database as a System.Data.DataSet, written with its schema (gzipped XML) to the database file on
// Close and read back on Connect. The password is kept in the file and checked on Connect.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace VistaDB
{
    public enum VistaDBType { Int32, Int, Varchar, NChar, NText, VarBinary, Blob, DateTime }

    public enum CypherType { None }

    [Flags]
    public enum VDBIndexOption { Default = 0, Primary = 1, Unique = 2, Master = 4, ActiveUnique = 8 }

    public enum VDBDatabaseParam { None }

    public class VistaDBException : Exception
    {
        public VistaDBException(string message, bool critical = false) : base(message)
        {
            Critical = critical;
        }

        public bool Critical { get; private set; }
    }

    /// <summary>
    /// The database file: a DataSet with its schema, the password and each table's indexes as extended properties.
    /// </summary>
    internal static class VistaDBFile
    {
        public static DataSet Load(string filename, string password)
        {
            if (!File.Exists(filename))
                throw new VistaDBException("Database file not found: " + filename, true);
            var data = new DataSet();
            try
            {
                using (var stream = new GZipStream(File.OpenRead(filename), CompressionMode.Decompress))
                    data.ReadXml(stream, XmlReadMode.ReadSchema);
            }
            catch (Exception e) when (!(e is VistaDBException))
            {
                throw new VistaDBException("Not a database file: " + filename, true);
            }
            if ((string)data.ExtendedProperties["Password"] != (password ?? ""))
                throw new VistaDBException("Invalid password", true);
            return data;
        }

        public static void Save(DataSet data, string filename)
        {
            using (var stream = new GZipStream(File.Create(filename), CompressionLevel.Optimal))
                data.WriteXml(stream, XmlWriteMode.WriteSchema);
        }

        public static DataTable Table(DataSet data, string name)
        {
            if (!data.Tables.Contains(name))
                throw new VistaDBException("Table not found: " + name);
            return data.Tables[name];
        }

        /// <summary>Index name, option and expression (';'-separated column names) of each index of the table.</summary>
        public static List<Tuple<string, VDBIndexOption, string>> Indexes(DataTable table)
        {
            var list = new List<Tuple<string, VDBIndexOption, string>>();
            var text = table.ExtendedProperties["Indexes"] as string;
            if (!string.IsNullOrEmpty(text))
                foreach (string entry in text.Split('/'))
                {
                    string[] parts = entry.Split('|');
                    list.Add(Tuple.Create(parts[0], (VDBIndexOption)int.Parse(parts[1]), parts[2]));
                }
            return list;
        }

        public static void SetIndexes(DataTable table, IEnumerable<Tuple<string, VDBIndexOption, string>> indexes)
        {
            table.ExtendedProperties["Indexes"] = string.Join("/", indexes.Select(i => i.Item1 + "|" + (int)i.Item2 + "|" + i.Item3));
        }
    }

    public class VistaDBDatabase
    {
        private DataSet _data;

        public VistaDBDatabase(string filename)
        {
            DatabaseName = filename;
        }

        public string DatabaseName { get; set; }

        public string Password { get; set; }

        public CypherType Cypher { get; set; }

        public bool Exclusive { get; set; }

        public bool ReadOnly { get; set; }

        public VDBDatabaseParam Parameters { get; set; }

        /// <summary>
        /// Always false here, and Locale is always the invariant culture's LCID, whatever the file
        /// was created with. A real VistaDB database reports its own settings, which
        /// VistaDB20DataUpdater.PackDatabase passes back unchanged.
        /// </summary>
        public bool CaseSensitive { get { return false; } }

        public int Locale { get { return CultureInfo.InvariantCulture.LCID; } }

        public bool Connected { get { return _data != null; } }

        internal DataSet Data
        {
            get
            {
                if (_data == null)
                    throw new VistaDBException("Database is not connected", true);
                return _data;
            }
        }

        public void Connect()
        {
            _data = VistaDBFile.Load(DatabaseName, Password);
        }

        public void CreateDatabase(int pageSize, bool exclusive)
        {
            _data = new DataSet("Database");
            _data.ExtendedProperties["Password"] = Password ?? "";
            VistaDBFile.Save(_data, DatabaseName);
        }

        public void Close()
        {
            if (_data != null && !ReadOnly)
                VistaDBFile.Save(_data, DatabaseName);
            _data = null;
        }

        public bool IsTableExist(string tableName)
        {
            return Data.Tables.Contains(tableName);
        }

        public string[] EnumTables()
        {
            return Data.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray();
        }

        public void DropTable(string tableName)
        {
            Data.Tables.Remove(VistaDBFile.Table(Data, tableName));
        }

        public void DropTableInstantly(string tableName)
        {
            DropTable(tableName);
        }

        /// <summary>
        /// Rewrites the open database under the new password.
        /// </summary>
        public void PackDatabase(string oldPassword, CypherType oldCypher, string newPassword, CypherType newCypher,
            bool caseSensitive, int locale, bool dropRowVersion)
        {
            // Here packing only checks and swaps the stored password and saves the file. The
            // cyphers, case sensitivity, locale and dropRowVersion are ignored, whereas the real
            // pack rebuilds the database with them.
            if ((string)Data.ExtendedProperties["Password"] != (oldPassword ?? ""))
                throw new VistaDBException("Invalid password", true);
            Data.ExtendedProperties["Password"] = newPassword ?? "";
            Password = newPassword;
            VistaDBFile.Save(Data, DatabaseName);
        }
    }

    public class VistaDBColumn
    {
        internal VistaDBColumn(DataColumn column)
        {
            Name = column.ColumnName;
            VistaDBType = (VistaDBType)Enum.Parse(typeof(VistaDBType), (string)column.ExtendedProperties["Type"]);
            ColumnWidth = int.Parse((string)column.ExtendedProperties["Width"]);
            AllowNull = column.ExtendedProperties["Required"] as string != "True";
        }

        public string Name { get; private set; }

        public VistaDBType VistaDBType { get; private set; }

        public int ColumnWidth { get; private set; }

        /// <summary>
        /// Always 0 in this stub, whatever decimals the column was created with, unlike the real
        /// column, which reports its own scale.
        /// </summary>
        public int ColumnDecimals { get { return 0; } }

        public bool AllowNull { get; private set; }

        public bool Unicode { get { return VistaDBType == VistaDBType.NChar || VistaDBType == VistaDBType.NText; } }
    }

    public class VistaDBColumnCollection : List<VistaDBColumn>
    {
        public VistaDBColumn this[string name]
        {
            get
            {
                var column = Find(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (column == null)
                    throw new VistaDBException("Column not found: " + name);
                return column;
            }
        }
    }

    public class VistaDBNewColumn
    {
        public VistaDBNewColumn(string name, VistaDBType type, int width, short decimals, bool required,
            bool readOnly, bool encrypted, bool packed, bool hidden, bool unicode)
        {
            Name = name;
            Type = type;
            Width = width;
            Required = required;
        }

        public string Name { get; private set; }

        public VistaDBType Type { get; private set; }

        public int Width { get; private set; }

        public bool Required { get; private set; }
    }

    /// <summary>
    /// A table and its cursor. SetFilter, ClearFilter, First and Last take the rows that match the filter,
    /// in the order of the active index; Next walks that list. Put* write to the current row, Insert starts a
    /// new one and Post keeps it.
    /// </summary>
    public class VistaDBTable
    {
        private readonly VistaDBDatabase _database;
        private string _name;
        private string _filter = "";
        private string _activeIndex;
        private List<DataRow> _rows = new List<DataRow>();
        private int _pos;
        private DataRow _newRow;
        private DataTable _creating;
        private bool _altering;

        public VistaDBTable(VistaDBDatabase database, string tableName)
        {
            _database = database;
            _name = tableName;
        }

        public string TableName { get { return _name; } }

        private DataTable Table { get { return VistaDBFile.Table(_database.Data, _name); } }

        private DataRow Current
        {
            get
            {
                if (_newRow != null)
                    return _newRow;
                if (EndOfSet())
                    throw new VistaDBException("No current row in " + _name);
                return _rows[_pos];
            }
        }

        public VistaDBColumnCollection Columns
        {
            get
            {
                var columns = new VistaDBColumnCollection();
                columns.AddRange(Table.Columns.Cast<DataColumn>().Select(c => new VistaDBColumn(c)));
                return columns;
            }
        }

        public string ActiveIndex
        {
            get { return _activeIndex; }
            set
            {
                if (!IsIndexExists(value))
                    throw new VistaDBException("Index not found: " + value);
                _activeIndex = value;
            }
        }

        #region Cursor

        public void Open()
        {
            VistaDBFile.Table(_database.Data, _name);
            _filter = "";
            Load(false);
        }

        public void Close()
        {
            _rows.Clear();
            _newRow = null;
        }

        private void Load(bool last)
        {
            string sort = "";
            var index = _activeIndex == null ? null : VistaDBFile.Indexes(Table).FirstOrDefault(i => i.Item1 == _activeIndex);
            if (index != null)
                sort = string.Join(",", index.Item3.Split(';').Select(c => "[" + c.Trim() + "]"));
            _rows = Table.Select(_filter, sort).ToList();
            _pos = last ? _rows.Count - 1 : 0;
            _newRow = null;
        }

        public void SetFilter(string filter)
        {
            _filter = filter ?? "";
            Load(false);
        }

        public void ClearFilter()
        {
            SetFilter("");
        }

        public void ClearScope()
        {
        }

        public void First()
        {
            Load(false);
        }

        public void Last()
        {
            Load(true);
        }

        public void Next()
        {
            _newRow = null;
            do
            {
                _pos++;
            }
            while (_pos < _rows.Count && _rows[_pos].RowState == DataRowState.Detached);
        }

        public bool EndOfSet()
        {
            return _pos < 0 || _pos >= _rows.Count || _rows[_pos].RowState == DataRowState.Detached;
        }

        /// <summary>
        /// Finds a row by its key, written "Column:value;Column:value".
        /// </summary>
        public bool Find(string key)
        {
            var parts = key.Split(';').Select(p => p.Split(new[] { ':' }, 2)).ToList();
            for (int i = 0; i < _rows.Count; i++)
            {
                DataRow row = _rows[i];
                if (row.RowState != DataRowState.Detached &&
                    parts.All(p => string.Equals(Convert.ToString(row[p[0]], CultureInfo.InvariantCulture), p[1].Trim('\''), StringComparison.OrdinalIgnoreCase)))
                {
                    _pos = i;
                    _newRow = null;
                    return true;
                }
            }
            return false;
        }

        public long RowCount()
        {
            return Table.Rows.Count;
        }

        public long ColumnCount()
        {
            return Table.Columns.Count;
        }

        /// <summary>
        /// Gives the cursor's position in the current filtered, sorted list, not an ID stored with
        /// the row as VistaDB's row IDs are. The value changes with the filter or index.
        /// </summary>
        public long CurrentRowID()
        {
            return _pos;
        }

        public int ColumnIndex(string columnName)
        {
            return Column(columnName).Ordinal;
        }

        private DataColumn Column(string columnName)
        {
            DataColumn column = Table.Columns[columnName];
            if (column == null)
                throw new VistaDBException("Column not found: " + columnName);
            return column;
        }

        private DataColumn Column(int index)
        {
            if (index < 0 || index >= Table.Columns.Count)
                throw new VistaDBException("Column not found: " + index);
            return Table.Columns[index];
        }

        #endregion

        #region Rows

        public void Insert()
        {
            _newRow = Table.NewRow();
        }

        public void Post()
        {
            if (_newRow == null)
                return;
            Table.Rows.Add(_newRow);
            _rows.Add(_newRow);
            _pos = _rows.Count - 1;
            _newRow = null;
        }

        public void DeleteCurrentRow()
        {
            DataRow row = Current;
            if (row == _newRow)
                _newRow = null;
            else
                Table.Rows.Remove(row);
        }

        public void DeleteAllRows(bool a, bool b)
        {
            Table.Rows.Clear();
            Load(false);
        }

        private void Put(DataColumn column, object value)
        {
            if (value == null || value is DBNull)
                Current[column] = DBNull.Value;
            else
                Current[column] = Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
        }

        public void PutInt32(string columnName, int value) { Put(Column(columnName), value); }

        public void PutString(string columnName, string value) { Put(Column(columnName), value); }

        public void PutDateTime(string columnName, DateTime value) { Put(Column(columnName), value); }

        public void PutBlob(string columnName, byte[] value) { Put(Column(columnName), value); }

        public void PutObject(string columnName, object value) { Put(Column(columnName), value); }

        public void PutObject(int columnIndex, object value) { Put(Column(columnIndex), value); }

        public void SetNull(string columnName) { Put(Column(columnName), null); }

        private object Get(DataColumn column)
        {
            object value = Current[column];
            return value is DBNull ? null : value;
        }

        public bool GetNull(string columnName) { return Get(Column(columnName)) == null; }

        public bool GetNull(int columnIndex) { return Get(Column(columnIndex)) == null; }

        public object GetObject(string columnName) { return Get(Column(columnName)); }

        public int GetInt32(string columnName) { return Convert.ToInt32(Get(Column(columnName)) ?? 0); }

        public int GetInt32(int columnIndex) { return Convert.ToInt32(Get(Column(columnIndex)) ?? 0); }

        public string GetString(string columnName) { return Convert.ToString(Get(Column(columnName)) ?? "", CultureInfo.InvariantCulture); }

        public string GetString(int columnIndex) { return Convert.ToString(Get(Column(columnIndex)) ?? "", CultureInfo.InvariantCulture); }

        public string GetMemo(string columnName) { return GetString(columnName); }

        public string GetMemo(int columnIndex) { return GetString(columnIndex); }

        public DateTime GetDateTime(int columnIndex) { return (DateTime)(Get(Column(columnIndex)) ?? DateTime.MinValue); }

        public long GetBlob(string columnName, out byte[] value) { return GetBlob(Column(columnName), out value); }

        public long GetBlob(int columnIndex, out byte[] value) { return GetBlob(Column(columnIndex), out value); }

        private long GetBlob(DataColumn column, out byte[] value)
        {
            value = (byte[])Get(column) ?? new byte[0];
            return value.Length;
        }

        #endregion

        #region Schema

        public void CreateNew()
        {
            if (_database.IsTableExist(_name))
                throw new VistaDBException("Table exists: " + _name);
            _creating = new DataTable(_name);
        }

        /// <summary>
        /// Only name, type, width and required are kept. Decimals and the readOnly, encrypted,
        /// packed, hidden and unicode flags are ignored, and Unicode is later derived from the type
        /// alone. VistaDB stores these column attributes.
        /// </summary>
        public void CreateColumn(string name, VistaDBType type, int width, short decimals, bool required,
            bool readOnly, bool encrypted, bool packed, bool hidden, bool unicode)
        {
            DataTable table = _creating ?? (_altering ? Table : null);
            if (table == null)
                throw new VistaDBException("Table " + _name + " is not being created or altered");
            var column = new DataColumn(name, ClrType(type));
            if (type == VistaDBType.DateTime)
                column.DateTimeMode = DataSetDateTime.Unspecified;
            column.ExtendedProperties["Type"] = type.ToString();
            column.ExtendedProperties["Width"] = width.ToString(CultureInfo.InvariantCulture);
            column.ExtendedProperties["Required"] = required.ToString();
            table.Columns.Add(column);
        }

        public void CreateColumn(VistaDBNewColumn column)
        {
            CreateColumn(column.Name, column.Type, column.Width, 0, column.Required, false, false, false, false, false);
        }

        private static Type ClrType(VistaDBType type)
        {
            switch (type)
            {
                case VistaDBType.Int32:
                case VistaDBType.Int:
                    return typeof(int);
                case VistaDBType.VarBinary:
                case VistaDBType.Blob:
                    return typeof(byte[]);
                case VistaDBType.DateTime:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        public void CreateFinalize()
        {
            _database.Data.Tables.Add(_creating);
            _creating = null;
        }

        public void CreateIndex(string name, string expression, VDBIndexOption option, bool descending, int reserved = 0)
        {
            DataTable table = Table;
            foreach (string column in expression.Split(';'))
                Column(column.Trim());
            // An index here is only a recorded name, option and expression. Primary and Unique
            // options enforce nothing and descending is ignored, whereas a real unique index
            // rejects duplicate keys.
            var indexes = VistaDBFile.Indexes(table).Where(i => i.Item1 != name).ToList();
            indexes.Add(Tuple.Create(name, option, expression));
            VistaDBFile.SetIndexes(table, indexes);
        }

        public bool IsIndexExists(string name)
        {
            return VistaDBFile.Indexes(Table).Any(i => i.Item1 == name);
        }

        public void AlterTable()
        {
            VistaDBFile.Table(_database.Data, _name);
            _altering = true;
        }

        public void AlterColumn(string oldName, string newName, VistaDBType type, int width, short decimals, bool required,
            bool readOnly, bool encrypted, bool packed, bool hidden, bool unicode)
        {
            if (!_altering)
                throw new VistaDBException("Table " + _name + " is not being altered");
            DataColumn column = Column(oldName);
            column.ColumnName = newName;
            column.ExtendedProperties["Width"] = width.ToString(CultureInfo.InvariantCulture);
            column.ExtendedProperties["Required"] = required.ToString();
        }

        public void DropColumn(string columnName)
        {
            if (!_altering)
                throw new VistaDBException("Table " + _name + " is not being altered");
            DataTable table = Table;
            table.Columns.Remove(Column(columnName));
            VistaDBFile.SetIndexes(table, VistaDBFile.Indexes(table).Where(i => !i.Item3.Split(';').Contains(columnName)));
        }

        public void AlterTableFinalize(bool keepData)
        {
            _altering = false;
        }

        public void RenameTable(string newName)
        {
            Table.TableName = newName;
            _name = newName;
        }

        /// <summary>
        /// The stand-in runs no triggers, so there is none to drop.
        /// </summary>
        public void DropTrigger(string triggerName)
        {
        }

        #endregion
    }
}
