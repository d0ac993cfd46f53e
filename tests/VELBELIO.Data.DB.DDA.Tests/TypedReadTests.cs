/*
 * Builds a one-row table in a database at a path from Files.NewPath and checks which .NET value
 * GetObject returns when that row is read through each ColumnType. Each test calls Row for its own
 * table and then passes a column ordinal. The ordinals follow the CreateColumn order, from Text at
 * 0 to NoPicture at 10.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using VELBELIO.Data.NextDB;
using VistaDB;
using Xunit;

namespace VELBELIO.Data.DB.DDA.Tests
{
    public class TypedReadTests
    {
        /// <summary>
        /// Shared by Row and the first test so that the date read back can be compared with the one
        /// stored.
        /// </summary>
        private static readonly DateTime Born = new DateTime(1901, 2, 3);

        /// <summary>A table of one row that holds a value of each kind.</summary>
        private static VistaDBTable Row()
        {
            var db = new VistaDBDatabase(Files.NewPath());
            db.CreateDatabase(0, true);
            var table = new VistaDBTable(db, "Item");
            table.CreateNew();
            table.CreateColumn("Text", VistaDBType.Blob);
            table.CreateColumn("Flag", VistaDBType.Int32);
            table.CreateColumn("Born", VistaDBType.DateTime);
            // Died is never written, so column 3 stays unset for the null-date and boolean checks.
            table.CreateColumn("Died", VistaDBType.DateTime);
            table.CreateColumn("Guid", VistaDBType.Varchar, 40);
            table.CreateColumn("Count", VistaDBType.Int32);
            table.CreateColumn("Name", VistaDBType.Varchar, 255);
            table.CreateColumn("Memo", VistaDBType.NText, 2000);
            table.CreateColumn("Data", VistaDBType.VarBinary);
            table.CreateColumn("Picture", VistaDBType.Blob);
            table.CreateColumn("NoPicture", VistaDBType.Blob);
            table.CreateFinalize();
            table.Open();
            table.Insert();
            // Stored as UTF-16 bytes, which the first test expects ctBlob to read back as the
            // string "Notes".
            table.PutBlob("Text", Encoding.Unicode.GetBytes("Notes"));
            table.PutInt32("Flag", 2);
            table.PutDateTime("Born", Born);
            table.PutString("Guid", "1b4e28ba-2fa1-11d2-883f-0016d3cca427");
            table.PutInt32("Count", 7);
            // A verbatim string keeps the backslash escape as plain text, so GetObject is expected
            // to return the accented form.
            table.PutString("Name", @"\u0160tefan");
            table.PutString("Memo", @"Ji\u0159i");
            table.PutBlob("Data", new byte[] { 1, 2, 3 });
            using (var bitmap = new Bitmap(3, 2))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                table.PutBlob("Picture", stream.ToArray());
            }
            // An empty blob, which the second test expects ctImage to read as null.
            table.PutBlob("NoPicture", new byte[0]);
            // Post commits the inserted row, and Row returns the table while it is still open.
            table.Post();
            return table;
        }

        [Fact]
        public void J18_GetObject_reads_each_column_type()
        {
            VistaDBTable row = Row();

            Assert.Equal("Notes", row.GetObject(ColumnType.ctBlob, 0));
            // Flag holds 2, so the stored 2 is expected to read as true.
            Assert.Equal(true, row.GetObject(ColumnType.ctBoolean, 1));
            Assert.Equal(Born, row.GetObject(ColumnType.ctDate, 2));
            Assert.Equal(new Guid("1b4e28ba-2fa1-11d2-883f-0016d3cca427"), row.GetObject(ColumnType.ctGuid, 4));
            Assert.Equal(7, row.GetObject(ColumnType.ctInteger, 5));
            Assert.Equal("Štefan", row.GetObject(ColumnType.ctString, 6));
            // ctBinary yields a Binary whose bytes must equal the three stored ones.
            Assert.Equal(new byte[] { 1, 2, 3 }, ((Binary)row.GetObject(ColumnType.ctBinary, 8)).ToArray());
            var picture = (Bitmap)row.GetObject(ColumnType.ctImage, 9);
            Assert.Equal(new Size(3, 2), picture.Size);
        }

        [Fact]
        public void J18_memo_columns_null_dates_and_empty_images()
        {
            VistaDBTable row = Row();

            Assert.Equal("Jiři", row.GetObject(ColumnType.ctString, 7));
            // The unset Died column is expected to read as DateTime.MinValue, and as false when
            // read as a boolean.
            Assert.Equal(DateTime.MinValue, row.GetObject(ColumnType.ctDate, 3));
            Assert.Equal(false, row.GetObject(ColumnType.ctBoolean, 3));
            Assert.Null(row.GetObject(ColumnType.ctImage, 10));
        }
    }
}
