/*
 * Plain data holders that describe a VistaDB table: its name, its columns with type, size,
 * required flag and default, and its indexes with name, expression and option.
 */
using System;
using VistaDB;

namespace VELBELIO.Data.DB.DDA
{
    class VistaDBTableDef
    {
        internal VistaDBTableDef()
        {
            // A new definition is marked for data transfer until a caller clears TransferData.
            TransferData = true;
        }
        public string Name { get; set; }
        public bool TransferData { get; set; }
        public VistaDBColumnDef[] Columns { get; set; }
        public VistaDBIndexDef[] Indexes { get; set; }
    }

    class VistaDBColumnDef
    {
        public string Name { get; set; }
        public VistaDBType Type { get; set; }
        public int Size { get; set; }
        public bool Required { get; set; }
        public object DefaultValue { get; set; }
    }

    class VistaDBIndexDef
    {
        public string Name;
        public string Expression;
        public VDBIndexOption Option;
    }
}
