/*
 * Checks the two Mac-to-Windows converters by seeding a file with rows, converting it in place,
 * and reading it back. The checks cover kept data, the new version settings, rows the seeded
 * tables already hold, and the per-table ID indexes. One test breaks the Person table on purpose
 * to show that a failed conversion leaves the file as it was.
 */
using System.Linq;
using VELBELIO.Data.NextDB.Converters;
using VistaDB;
using Xunit;

namespace VELBELIO.Data.DB.DDA.Tests
{
    public class MacConverterTests
    {
        /// <summary>
        /// The Mac 1 tests use Password1 and the Mac 2 test uses Password2, the same passwords the
        /// Files helpers use to build each version.
        /// </summary>
        private static readonly string P1 = FileConverter.Password1;
        private static readonly string P2 = FileConverter.Password2;

        [Fact]
        public void J15_a_mac_1_file_becomes_a_windows_20100406_file()
        {
            // The test starts from a 20090330 file and seeds a person, a fact linked to that
            // person and a HomePerson setting.
            string path = Files.Win2009();
            Files.Insert(path, P1, "Person", new object[] { "ID", 1, "Name", "Ann", "BirthDate1", 400 });
            Files.Insert(path, P1, "Fact", new object[] { "ID", 1, "LinkID", 1, "FactTypeID", 1, "AssertionDate1", 400, "AssertionText", "born" });
            Files.Insert(path, P1, "Setting", new object[] { "ID", 2, "Name", "HomePerson", "StringValue", "1" });

            // The converter takes only a path and rewrites that file, so the same path is read
            // afterwards.
            new FileConverterMac1Win().Convert(path);

            var person = Files.Row(path, P1, "Person", 1);
            Assert.Equal(new object[] { "Ann", 400 }, new[] { person["Name"], person["BirthDate1"] });
            Assert.Equal("born", Files.Row(path, P1, "Fact", 1)["AssertionText"]);
            Assert.Equal(new[] { "1" }, Files.Setting(path, P1, "HomePerson"));
            // After conversion FileVersion reads 20100406 and FileRevision reads 0, each as a
            // single setting row.
            Assert.Equal(new[] { "20100406" }, Files.Setting(path, P1, "FileVersion"));
            Assert.Equal(new[] { "0" }, Files.Setting(path, P1, "FileRevision"));
            // FactType 88 and Category 9 were not inserted here, so these rows show the seed data
            // the converted file holds.
            Assert.Equal("_INIT", Files.Row(path, P1, "FactType", 88)["Tag"]);
            Assert.Equal("Stories", Files.Row(path, P1, "Category", 9)["Name"]);
            VistaDBDatabase db = Files.Open(path, P1);
            // Every table with an ID column must carry an index named after it, for example
            // Person_ID_IDX for Person.
            Assert.All(db.EnumTables().Where(t => new VistaDBTable(db, t).ColumnExists("ID")), t => Assert.True(new VistaDBTable(db, t).IsIndexExists(t + "_ID_IDX")));
            db.Close();
        }

        [Fact]
        public void J15_a_row_the_windows_file_refuses_fails_the_conversion_and_keeps_the_file()
        {
            string path = Files.Win2009();
            VistaDBDatabase db = Files.Open(path, P1);
            var person = new VistaDBTable(db, "Person");
            // Dropping PersonGUID leaves a Person row the Windows file refuses, which makes the
            // converter throw.
            person.AlterTable();
            person.DropColumn("PersonGUID");
            person.AlterTableFinalize(true);
            db.Close();
            Files.Insert(path, P1, "Person", new object[] { "ID", 1, "Name", "Ann" });

            Assert.ThrowsAny<System.FormatException>(() => new FileConverterMac1Win().Convert(path));

            // The person and the old FileVersion of 20090330 are still there after the throw, so
            // the failed run left the file unchanged.
            Assert.Equal("Ann", Files.Row(path, P1, "Person", 1)["Name"]);
            Assert.Equal(new[] { "20090330" }, Files.Setting(path, P1, "FileVersion"));
        }

        [Fact]
        public void J16_a_mac_2_file_becomes_a_windows_20110721_file()
        {
            string path = Files.Win2012();
            // A FileVersion setting is inserted before the revision 1 converter runs, so the file
            // carries its version when that converter runs.
            Files.Insert(path, P2, "Setting", new object[] { "ID", 1, "Name", "FileVersion", "StringValue", "20110721" });
            new FileConverter20110721To20110721_1().Convert(path);
            Files.Insert(path, P2, "Person", new object[] { "ID", 1, "Name", "Ann", "BirthDate", "400" });
            Files.Insert(path, P2, "Fact", new object[] { "ID", 1, "LinkID", 1, "Date", "400", "Status", "proven" });
            Files.Insert(path, P2, "WebLink", new object[] { "ID", 1, "Url", "http://localhost/" });
            Files.Insert(path, P2, "Cache", new object[] { "ID", 1, "Name", "c" });
            // Deleted rows are keyed by ItemID and TableID and have no ID column.
            Files.Insert(path, P2, "Deleted", new object[] { "ItemID", 1, "TableID", 1, "DeleteDate", System.DateTime.Now });

            new FileConverterMac2Win().Convert(path);

            Assert.Equal(new object[] { "Ann", "400" }, new[] { Files.Row(path, P2, "Person", 1)["Name"], Files.Row(path, P2, "Person", 1)["BirthDate"] });
            Assert.Equal("400", Files.Row(path, P2, "Fact", 1)["Date"]);
            // The conversion drops Fact.Status and MediaFile.IsPrivate, removes the WebLink table
            // and empties Cache and Deleted, while keeping the person and fact values as text.
            Assert.DoesNotContain("Status", Files.Columns(path, P2, "Fact"));
            Assert.DoesNotContain("IsPrivate", Files.Columns(path, P2, "MediaFile"));
            Assert.DoesNotContain("WebLink", Files.Tables(path, P2));
            Assert.Empty(Files.Rows(path, P2, "Cache"));
            Assert.Empty(Files.Rows(path, P2, "Deleted"));
            Assert.Equal(new[] { "20110721" }, Files.Setting(path, P2, "FileVersion"));
            Assert.Equal(new[] { "0" }, Files.Setting(path, P2, "FileRevision"));
        }
    }
}
