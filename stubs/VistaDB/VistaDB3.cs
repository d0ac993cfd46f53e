// Stand-in for the VistaDB 3 DDA API (namespaces VistaDB.DDA and VistaDB.Provider), written from the
// calls of Dda3FileConverter: a read face on the same database files as the VistaDB 2 stand-in (a Mac
// file is such a file), its password checked. Schema collections this engine has no concept of
// (identities, defaults, constraints, foreign keys, views) are empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace VistaDB.DDA
{
    public enum VistaDBDatabaseOpenMode { ExclusiveReadWrite }

    public static class VistaDBEngine
    {
        public static VistaDBConnections Connections { get; } = new VistaDBConnections();
    }

    public class VistaDBConnections
    {
        public IVistaDBDDA OpenDDA()
        {
            return new DDA();
        }

        private class DDA : IVistaDBDDA
        {
            public IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string password)
            {
                return new Database(VistaDBFile.Load(fileName, password));
            }
        }
    }

    public interface IVistaDBDDA
    {
        IVistaDBDatabase OpenDatabase(string fileName, VistaDBDatabaseOpenMode mode, string password);
    }

    public interface IVistaDBDatabase
    {
        bool IsClosed { get; }
        CultureInfo Culture { get; }
        bool CaseSensitive { get; }
        string Description { get; }
        int PageSize { get; }
        void Close();
        ArrayList EnumTables();
        IVistaDBTable OpenTable(string name, bool exclusive, bool readOnly);
        IVistaDBTableSchema TableSchema(string name);
    }

    public interface IVistaDBTable : IDisposable
    {
        bool EndOfTable { get; }
        bool IsClosed { get; }
        long RowCount { get; }
        IVistaDBRow CurrentRow { get; }
        void First();
        void Last();
        void Next();
        void Close();
        IVistaDBValue Get(int columnIndex);
        void SetFilter(string expression, bool optimize);
        void ResetFilter();
    }

    public interface IVistaDBRow
    {
        int Count { get; }
    }

    public interface IVistaDBValue
    {
        object Value { get; }
    }

    public interface IVistaDBTableSchema
    {
        int ColumnCount { get; }
        IVistaDBColumnAttributes this[int index] { get; }
        string Description { get; }
        VistaDBInfoCollection<IVistaDBIdentityInformation> Identities { get; }
        VistaDBInfoCollection<IVistaDBDefaultValueInformation> Defaults { get; }
        VistaDBInfoCollection<IVistaDBIndexInformation> Indexes { get; }
        VistaDBInfoCollection<IVistaDBConstraintInformation> Constraints { get; }
        VistaDBInfoCollection<IVistaDBRelationshipInformation> ForeignKeys { get; }
    }

    public interface IVistaDBColumnAttributes
    {
        string Name { get; }
        string Caption { get; }
        VistaDBType Type { get; }
        int MaxLength { get; }
        int CodePage { get; }
        bool AllowNull { get; }
        string Description { get; }
        bool ReadOnly { get; }
        bool Encrypted { get; }
    }

    public interface IVistaDBIdentityInformation
    {
        string StepExpression { get; }
        string SeedValue { get; }
    }

    public interface IVistaDBDefaultValueInformation
    {
        string Expression { get; }
        string Description { get; }
        bool UseInUpdate { get; }
    }

    public interface IVistaDBIndexInformation
    {
        bool FKConstraint { get; }
        bool Primary { get; }
        IVistaDBKeyColumn[] KeyStructure { get; }
    }

    public interface IVistaDBKeyColumn
    {
        int RowIndex { get; }
        bool Descending { get; }
    }

    public interface IVistaDBConstraintInformation
    {
        string Name { get; }
        string Expression { get; }
        string Description { get; }
        bool AffectsUpdate { get; }
        bool AffectsDelete { get; }
        bool AffectsInsertion { get; }
    }

    public interface IVistaDBRelationshipInformation
    {
        string Name { get; }
        string PrimaryTable { get; }
        string ForeignTable { get; }
        string ForeignKey { get; }
        string Description { get; }
        int UpdateIntegrity { get; }
        int DeleteIntegrity { get; }
    }

    /// <summary>
    /// Schema items by name; the indexer gives null for a name it lacks.
    /// </summary>
    public class VistaDBInfoCollection<T> : IEnumerable<T> where T : class
    {
        private readonly Dictionary<string, T> _items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        internal void Add(string name, T item)
        {
            _items[name] = item;
        }

        public int Count { get { return _items.Count; } }

        public IEnumerable<T> Values { get { return _items.Values; } }

        public T this[string name]
        {
            get
            {
                T item;
                return _items.TryGetValue(name, out item) ? item : null;
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class Database : IVistaDBDatabase
    {
        private DataSet _data;

        public Database(DataSet data)
        {
            _data = data;
        }

        public bool IsClosed { get { return _data == null; } }

        /// <summary>
        /// Culture and CaseSensitive are fixed in this stub, while the real engine reports the
        /// opened database's own settings.
        /// </summary>
        public CultureInfo Culture { get { return CultureInfo.InvariantCulture; } }

        public bool CaseSensitive { get { return false; } }

        public string Description { get { return string.Empty; } }

        /// <summary>
        /// Always 8 in this stub, while the real engine reports the page size of the opened
        /// database.
        /// </summary>
        public int PageSize { get { return 8; } }

        public void Close()
        {
            _data = null;
        }

        public ArrayList EnumTables()
        {
            return new ArrayList(_data.Tables.Cast<DataTable>().Select(t => t.TableName).ToList());
        }

        public IVistaDBTable OpenTable(string name, bool exclusive, bool readOnly)
        {
            // The exclusive and readOnly arguments are ignored in this stub, while the real engine
            // opens the table as they ask.
            return new Table(VistaDBFile.Table(_data, name));
        }

        public IVistaDBTableSchema TableSchema(string name)
        {
            return new TableSchema(VistaDBFile.Table(_data, name));
        }
    }

    internal class Table : IVistaDBTable, IVistaDBRow
    {
        private DataTable _table;
        private string _filter = "";
        private DataRow[] _rows;
        private int _pos;

        public Table(DataTable table)
        {
            _table = table;
            First();
        }

        public bool EndOfTable { get { return _pos < 0 || _pos >= _rows.Length; } }

        public bool IsClosed { get { return _table == null; } }

        public long RowCount { get { return _table.Rows.Count; } }

        public IVistaDBRow CurrentRow { get { return this; } }

        public int Count { get { return _table.Columns.Count; } }

        public void First()
        {
            _rows = _table.Select(_filter);
            _pos = 0;
        }

        public void Last()
        {
            _rows = _table.Select(_filter);
            _pos = _rows.Length - 1;
        }

        public void Next()
        {
            _pos++;
        }

        public void Close()
        {
            _table = null;
        }

        public void Dispose()
        {
            Close();
        }

        public IVistaDBValue Get(int columnIndex)
        {
            object value = EndOfTable ? null : _rows[_pos][columnIndex];
            return new RowValue(value is DBNull ? null : value);
        }

        public void SetFilter(string expression, bool optimize)
        {
            _filter = expression ?? "";
            First();
        }

        public void ResetFilter()
        {
            SetFilter("", false);
        }
    }

    internal class RowValue : IVistaDBValue
    {
        public RowValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }
    }

    internal class TableSchema : IVistaDBTableSchema
    {
        private readonly DataTable _table;

        public TableSchema(DataTable table)
        {
            _table = table;
            Indexes = new VistaDBInfoCollection<IVistaDBIndexInformation>();
            foreach (var index in VistaDBFile.Indexes(table))
                Indexes.Add(index.Item1, new Index(index.Item2, index.Item3.Split(';').Select(c => table.Columns[c.Trim()].Ordinal)));
        }

        public int ColumnCount { get { return _table.Columns.Count; } }

        public IVistaDBColumnAttributes this[int index] { get { return new Column(_table.Columns[index]); } }

        public string Description { get { return string.Empty; } }

        public VistaDBInfoCollection<IVistaDBIdentityInformation> Identities { get; } = new VistaDBInfoCollection<IVistaDBIdentityInformation>();

        public VistaDBInfoCollection<IVistaDBDefaultValueInformation> Defaults { get; } = new VistaDBInfoCollection<IVistaDBDefaultValueInformation>();

        public VistaDBInfoCollection<IVistaDBIndexInformation> Indexes { get; private set; }

        public VistaDBInfoCollection<IVistaDBConstraintInformation> Constraints { get; } = new VistaDBInfoCollection<IVistaDBConstraintInformation>();

        public VistaDBInfoCollection<IVistaDBRelationshipInformation> ForeignKeys { get; } = new VistaDBInfoCollection<IVistaDBRelationshipInformation>();
    }

    internal class Column : IVistaDBColumnAttributes
    {
        private readonly VistaDBColumn _column;

        public Column(DataColumn column)
        {
            _column = new VistaDBColumn(column);
        }

        public string Name { get { return _column.Name; } }
        public string Caption { get { return Name; } }
        public VistaDBType Type { get { return _column.VistaDBType; } }
        public int MaxLength { get { return _column.ColumnWidth; } }
        /// <summary>
        /// CodePage, ReadOnly and Encrypted are fixed in this stub, while the real engine reports
        /// each column's own settings.
        /// </summary>
        public int CodePage { get { return 0; } }
        public bool AllowNull { get { return _column.AllowNull; } }
        public string Description { get { return string.Empty; } }
        public bool ReadOnly { get { return false; } }
        public bool Encrypted { get { return false; } }
    }

    internal class Index : IVistaDBIndexInformation
    {
        public Index(VDBIndexOption option, IEnumerable<int> columns)
        {
            Primary = (option & VDBIndexOption.Primary) != 0;
            KeyStructure = columns.Select(c => (IVistaDBKeyColumn)new KeyColumn(c)).ToArray();
        }

        public bool FKConstraint { get { return false; } }
        public bool Primary { get; private set; }
        public IVistaDBKeyColumn[] KeyStructure { get; private set; }
    }

    internal class KeyColumn : IVistaDBKeyColumn
    {
        public KeyColumn(int rowIndex)
        {
            RowIndex = rowIndex;
        }

        public int RowIndex { get; private set; }
        /// <summary>
        /// Always false in this stub, while the real engine reports each key column's sort order.
        /// </summary>
        public bool Descending { get { return false; } }
    }
}

namespace VistaDB.Provider
{
    using VistaDB.DDA;

    public class VistaDBConnection : IDisposable
    {
        /// <summary>
        /// The database argument is ignored in this stub, while the real provider connection works
        /// on that database.
        /// </summary>
        public VistaDBConnection(IVistaDBDatabase database)
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Runs only "SELECT * FROM GetViews()": the engine has no views, so the result has no rows.
    /// </summary>
    public class VistaDBDataAdapter : IDisposable
    {
        private readonly string _commandText;

        public VistaDBDataAdapter(string commandText, VistaDBConnection connection)
        {
            _commandText = commandText;
        }

        public int Fill(DataTable dataTable)
        {
            // Any other command text throws NotSupportedException in this stub, while the real
            // adapter runs the SQL it is given.
            if (_commandText.Trim() != "SELECT * FROM GetViews()")
                throw new NotSupportedException(_commandText);
            dataTable.Columns.Add("VIEW_NAME");
            dataTable.Columns.Add("VIEW_DEFINITION");
            return 0;
        }

        public void Dispose()
        {
        }
    }
}
