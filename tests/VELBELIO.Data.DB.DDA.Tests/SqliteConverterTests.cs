/*
 * Checks conversion of a 20110721 revision 1 VistaDB file to a 2013 SQLite file in place, and back
 * again. File2011_1 seeds good rows alongside bad ones: a duplicate place ID, a fact with LinkID
 * 0, a fact with an unknown type, a child relationship to a missing person, an empty GUID and a
 * dangling BirthFactID. The SQLite side is read with plain SQL through Query, and the VistaDB side
 * through the Files helpers. One test also converts a separate SQLite sync file named by
 * SyncFilename.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using VELBELIO.Data.NextDB.Converters;
using VistaDB;
using Xunit;

namespace VELBELIO.Data.DB.DDA.Tests
{
    public class SqliteConverterTests
    {
        private static readonly string P2 = FileConverter.Password2;
        /// <summary>
        /// Created is a local time. The SQLite side reads it as UTC, so the checks compare it with
        /// Created.ToUniversalTime(), while the round trip back to VistaDB gives Created itself.
        /// </summary>
        private static readonly DateTime Created = new DateTime(2012, 6, 1, 10, 30, 0);
        private const string Guid1 = "1b4e28ba-2fa1-11d2-883f-0016d3cca427";
        private const string Rtf = @"{\rtf1 Caf\u00e9}";

        /// <summary>A 20110721 revision 1 file with people, facts, notes and settings.</summary>
        private static string File2011_1()
        {
            string path = Files.Win2012();
            new FileConverter20110721To20110721_1().Convert(path);
            Files.Insert(path, P2, "FactType", new object[] { "ID", 1, "Name", "Birth" });
            // The second ID 4 row, "Twice", is the duplicate the conversion must skip while still
            // copying Nice after it.
            Files.Insert(path, P2, "Place", new object[] { "ID", 4, "Name", "Lyon" }, new object[] { "ID", 4, "Name", "Twice" }, new object[] { "ID", 5, "Name", "Nice" });
            Files.Insert(path, P2, "Person",
                new object[] { "ID", 1, "PersonGUID", Guid1, "Name", @"\u0160tefan", "Private", 1, "BirthFactID", 1, "CreateDate", Created },
                new object[] { "ID", 2, "PersonGUID", "", "Name", "Bea", "BirthFactID", 99, "BirthPlaceID", 0 });
            Files.Insert(path, P2, "Fact",
                new object[] { "ID", 1, "LinkID", 1, "LinkTableID", 1, "FactTypeID", 1, "Date", "100:200", "PlaceID", 4, "Text", "born" },
                new object[] { "ID", 2, "LinkID", 0, "LinkTableID", 1, "FactTypeID", 1 },
                new object[] { "ID", 3, "LinkID", 2, "LinkTableID", 1, "FactTypeID", 7 });
            // No person 77 exists, so this row is dropped.
            Files.Insert(path, P2, "ChildRelationship", new object[] { "ID", 1, "PersonID", 77, "RelationshipID", 0 });
            Files.Insert(path, P2, "Note",
                new object[] { "ID", 1, "LinkID", 1, "LinkTableID", 1, "NoteText", Encoding.Unicode.GetBytes(Rtf) },
                new object[] { "ID", 2, "LinkID", 1, "LinkTableID", 1, "NoteText", Encoding.Unicode.GetBytes(@"Caf\u00e9") },
                new object[] { "ID", 3, "LinkID", 1, "LinkTableID", 1, "NoteText", Encoding.Unicode.GetBytes("Caf\\u00e9\n" + Rtf) });
            Files.Insert(path, P2, "Task", new object[] { "ID", 1, "LinkID", 0, "TaskText", "visit" });
            // WindowSize is not carried into the SQLite file, leaving only HomePerson.
            Files.Insert(path, P2, "Setting", new object[] { "ID", 3, "Name", "HomePerson", "StringValue", "1" }, new object[] { "ID", 4, "Name", "WindowSize", "StringValue", "9" });
            return path;
        }

        private static SQLiteConnection OpenSqlite(string path)
        {
            // With pooling off, disposing the connection releases the file. DateTimeKind=Utc makes
            // date columns read back as UTC.
            var connection = new SQLiteConnection("Data Source=" + path + ";Pooling=False;DateTimeKind=Utc");
            connection.Open();
            return connection;
        }

        private static List<object[]> Query(string path, string sql)
        {
            using (SQLiteConnection connection = OpenSqlite(path))
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                var rows = new List<object[]>();
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        // DBNull becomes null so tests can use Assert.Null and compare plain
                        // arrays.
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                return rows;
            }
        }

        [Fact]
        public void J13_20110721_1_becomes_a_2013_sqlite_file()
        {
            string path = File2011_1();

            new FileConverter20110721_1To20130101().Convert(path);

            Assert.Equal(20130101L, Query(path, "PRAGMA user_version")[0][0]);
            var andre = Query(path, "SELECT PersonGUID, Name, Private, BirthFactID, CreateDate FROM Person WHERE ID = 1")[0];
            // Types change on the SQLite side: the GUID reads back as Guid, Private as bool,
            // integers as long, and the escaped name as "Štefan".
            Assert.Equal(new object[] { new Guid(Guid1), "Štefan", true, 1L, Created.ToUniversalTime() }, andre);
            Assert.Equal(new object[] { "100:200", 4L, "born" }, Query(path, "SELECT Date, PlaceID, Text FROM Fact WHERE ID = 1")[0]);
            Assert.Equal(new object[] { "visit" }, Query(path, "SELECT TaskText FROM Task")[0]);
            // only a note that starts with the RTF marker is kept as RTF
            Assert.Equal(new object[] { Rtf, "Café", "Café\n{\\rtf1 Café}" }, Query(path, "SELECT NoteText FROM Note ORDER BY ID").Select(r => r[0]).ToArray());
        }

        [Fact]
        public void J13_skips_bad_rows_and_fixes_references()
        {
            string path = File2011_1();

            new FileConverter20110721_1To20130101().Convert(path);

            // LinkID 0 and a broken reference to a fact type: gone
            Assert.Equal(new object[] { 1L }, Query(path, "SELECT ID FROM Fact").Select(r => r[0]).ToArray());
            // a duplicate ID: skipped, and the rows after it still copied
            Assert.Equal(new object[] { "Lyon", "Nice" }, Query(path, "SELECT Name FROM Place ORDER BY ID").Select(r => r[0]).ToArray());
            // The relationship pointed at missing person 77 and is gone.
            Assert.Empty(Query(path, "SELECT ID FROM ChildRelationship"));
            var bea = Query(path, "SELECT PersonGUID, BirthFactID, BirthPlaceID FROM Person WHERE ID = 2")[0];
            // An empty GUID is replaced rather than kept.
            Assert.NotEqual(Guid.Empty, (Guid)bea[0]);
            Assert.Null(bea[1]);
            Assert.Null(bea[2]);
            Assert.Equal(new object[] { "HomePerson" }, Query(path, "SELECT Name FROM Setting").Select(r => r[0]).ToArray());
        }

        [Fact]
        public void J13_updates_the_sync_base_when_there_is_one()
        {
            string sync = Files.NewPath();
            using (SQLiteConnection connection = OpenSqlite(sync))
            using (SQLiteCommand cmd = connection.CreateCommand())
            {
                // The sync base is made with lowercase Record columns and Theme columns c1 to c3,
                // so the asserts can show the conversion renaming them while keeping the Theme
                // values.
                cmd.CommandText = "CREATE TABLE Record (allowadd INT, createdate DATETIME, sourceid INT, sourcename TEXT, sourcetype INT, updatedate DATETIME);" +
                                  "CREATE TABLE Theme (c1 TEXT, c2 TEXT, c3 TEXT); INSERT INTO Theme VALUES ('red', 'green', 'blue');";
                cmd.ExecuteNonQuery();
            }
            string path = File2011_1();

            new FileConverter20110721_1To20130101 { SyncFilename = sync }.Convert(path);

            Assert.Equal(new object[] { "red", "green", "blue" }, Query(sync, "SELECT c1st, c2nd, c3rd FROM Theme")[0]);
            Assert.Equal(new object[] { "AllowAdd", "CreateDate", "SourceID", "SourceName", "SourceType", "UpdateDate" },
                Query(sync, "SELECT name FROM pragma_table_info('Record')").Select(r => r[0]).ToArray());

            // A SyncFilename that names no file is skipped, and the conversion does not create it.
            string missing = Files.NewPath();
            new FileConverter20110721_1To20130101 { SyncFilename = missing }.Convert(File2011_1());
            Assert.False(File.Exists(missing));
        }

        [Fact]
        public void J14_a_2013_file_goes_back_to_20110721_1()
        {
            string path = File2011_1();
            new FileConverter20110721_1To20130101().Convert(path);

            // The reverse converter runs on the same path and turns the SQLite file back into a
            // VistaDB file under Password2.
            new FileConverter20130101To20110721_1().Convert(path);

            var andre = Files.Row(path, P2, "Person", 1);
            // The GUID comes back as a string, the name as escaped text again, Private as int 1
            // and CreateDate as the local Created.
            Assert.Equal(new object[] { Guid1, @"\u0160tefan", 1, 1, Created }, new[] { andre["PersonGUID"], andre["Name"], andre["Private"], andre["BirthFactID"], andre["CreateDate"] });
            var bea = Files.Row(path, P2, "Person", 2);
            // Bea's NULL BirthFactID comes back as 0.
            Assert.Equal(new object[] { "Bea", 0 }, new[] { bea["Name"], bea["BirthFactID"] });
            var fact = Files.Row(path, P2, "Fact", 1);
            Assert.Equal(new object[] { 1, "100:200", 4, "born" }, new[] { fact["FactTypeID"], fact["Date"], fact["PlaceID"], fact["Text"] });
            Assert.Equal(Rtf, Encoding.Unicode.GetString((byte[])Files.Row(path, P2, "Note", 1)["NoteText"]));
            Assert.Equal("Café", Encoding.Unicode.GetString((byte[])Files.Row(path, P2, "Note", 2)["NoteText"]));
            // Settings are renumbered from 1 in this order: FileVersion 20110721, HomePerson, and
            // FileRevision 1.
            Assert.Equal(new[] { "1 FileVersion 20110721", "2 HomePerson 1", "3 FileRevision 1" },
                Files.Rows(path, P2, "Setting").OrderBy(r => r["ID"]).Select(r => r["ID"] + " " + r["Name"] + " " + r["StringValue"]).ToArray());
            // The composite index on Fact exists again after the round trip.
            Assert.True(new VistaDBTable(Files.Open(path, P2), "Fact").IsIndexExists("Fact_Composite_IDX"));
        }
    }
}
