/*
 * A plain holder for one column's name, DbType, required flag and size.
 */
using System.Data;

namespace VELBELIO.Data.DB.DDA
{
    class SQLiteColumnDef
    {
        public string Name { get; set; }
        public DbType Type { get; set; }
        public bool Required { get; set; }
        public int Size { get; set; }
    }
}
