// Stand-in for VistaDB's migration tool (namespaces VDB3DBStructure and VistaDB20.DataReader), written
// from the calls of Dda3FileConverter: the structures hold what the converter hands them, and
// VistaDB20Reader writes rows into a Windows file through the VistaDB 2 stand-in.
using System;
using System.Linq;
using VDB3DBStructure;
using VistaDB;

namespace VDB3DBStructure
{
    public interface IMigrationDatabaseReader
    {
        void OpenDatabase();
        IMigrationTableReader OpenTable(string tableName);
        void CloseDatabase();
    }

    public interface IMigrationTableReader
    {
        void WriteRecord(object[] values);
        void Close();
    }

    public class DatabaseStructure
    {
        private readonly TableStructure[] _tables;

        /// <summary>
        /// Only the tables are kept. Views, lcid, case sensitivity, description and page size are
        /// dropped, whereas the real migration structure carries them into the target.
        /// </summary>
        public DatabaseStructure(TableStructure[] tables, ViewStructure[] views, int lcid, bool caseSensitive, string description, int pageSize)
        {
            _tables = tables;
        }

        public int TableCount { get { return _tables.Length; } }

        public TableStructure this[int index] { get { return _tables[index]; } }

        /// <summary>
        /// The structure for the Windows target: the same tables, every column checked.
        /// </summary>
        public DatabaseStructure Convert(int platform, int lcid)
        {
            var tables = _tables.Select(t => new TableStructure(
                t.Columns.Select(c => new ColumnStructure(c.Name) { Checked = true }).ToArray(), null, null, null, t.TableName, null)).ToArray();
            return new DatabaseStructure(tables, null, lcid, false, null, 0);
        }
    }

    public class TableStructure
    {
        public TableStructure(ColumnStructure[] columns, IndexStructure[] indexes, ForeignKeyStructure[] foreignKeys,
            ConstraintStructure[] constraints, string tableName, string description)
        {
            Columns = new ColumnStructureCollection(columns);
            TableName = tableName;
        }

        public string TableName { get; private set; }

        public ColumnStructureCollection Columns { get; private set; }
    }

    public class ColumnStructureCollection : System.Collections.Generic.List<ColumnStructure>
    {
        public ColumnStructureCollection(ColumnStructure[] columns) : base(columns)
        {
        }

        public int CheckedCount { get { return this.Count(c => c.Checked); } }
    }

    public class ColumnStructure
    {
        internal ColumnStructure(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Only the name is kept. Type, length, nullability and the other attributes are ignored
        /// here, whereas the real column structure describes the column with them.
        /// </summary>
        public ColumnStructure(string name, string caption, int type, int maxLength, int codePage, bool identity, string seed,
            string step, string defaultExpression, string defaultDescription, bool useInUpdate, bool allowNull,
            string description, bool readOnly, bool packed, bool encrypted, bool sync) : this(name)
        {
        }

        public string Name { get; private set; }

        public bool Checked { get; set; }
    }

    public class IndexStructure
    {
    }

    public class ForeignKeyStructure
    {
        public ForeignKeyStructure(string name, string primaryTable, string foreignTable, string primaryKey, string foreignKey,
            string description, int updateIntegrity, int deleteIntegrity)
        {
        }
    }

    public class ConstraintStructure
    {
        public ConstraintStructure(string name, string expression, string description, bool affectsUpdate, bool affectsDelete, bool affectsInsertion)
        {
        }
    }

    public class ViewStructure
    {
        public ViewStructure(string name, string expression, string description)
        {
        }
    }
}

namespace VistaDB20.DataReader
{
    /// <summary>
    /// Opens a Windows (VistaDB 2) file to write the migrated rows into.
    /// </summary>
    public class VistaDB20Reader : IMigrationDatabaseReader
    {
        private readonly string _fileName;
        private readonly string _password;

        public VistaDB20Reader(string fileName, int options, string password)
        {
            _fileName = fileName;
            _password = password;
        }

        public VistaDBDatabase Database { get; private set; }

        public void OpenDatabase()
        {
            Database = new VistaDBDatabase(_fileName) { Password = _password, Exclusive = true };
            Database.Connect();
        }

        /// <summary>
        /// The table's writer, null for a table the file lacks.
        /// </summary>
        public IMigrationTableReader OpenTable(string tableName)
        {
            return Database.IsTableExist(tableName) ? new TableWriter(new VistaDBTable(Database, tableName)) : null;
        }

        public void CloseDatabase()
        {
            Database.Close();
        }

        private class TableWriter : IMigrationTableReader
        {
            private readonly VistaDBTable _table;

            public TableWriter(VistaDBTable table)
            {
                _table = table;
                _table.Open();
            }

            /// <summary>
            /// Inserts a row, values in column order; values past the last column are left out.
            /// </summary>
            public void WriteRecord(object[] values)
            {
                _table.Insert();
                for (int i = 0, l = Math.Min(values.Length, (int)_table.ColumnCount()); i < l; i++)
                    _table.PutObject(i, values[i]);
                _table.Post();
            }

            public void Close()
            {
                _table.Close();
            }
        }
    }
}
