/*
 * Runs each VELBELIO file converter on a fresh database file and checks the schema, data and
 * settings it leaves behind. Every test gets a file from a Files factory named for a starting
 * format (Win2007_1, Win2009, Win2010, Win2012). It seeds rows with Files.Insert, given as
 * alternating column names and values, calls Convert on the path, and reads the file back through
 * Files.Columns, Rows, Row, Tables and Setting, using the password of the format the file should
 * now be in. Where a converter needs a format between the factory ones, the test first runs the
 * converter that produces it, so it also depends on that converter. The last tests call the static
 * publication-type maps and the AppendColumns table extension directly.
 */
using System;
using System.Linq;
using System.Text;
using VELBELIO.Data.NextDB.Converters;
using VistaDB;
using Xunit;

namespace VELBELIO.Data.DB.DDA.Tests
{
    public class DdaConverterTests
    {
        /// <summary>
        /// Read once from FileConverter. Files up to 20100406 open with P1, and from 20110721 on
        /// they open with P2. J9 checks that after its upgrade P1 no longer opens the file.
        /// </summary>
        private static readonly string P1 = FileConverter.Password1;
        private static readonly string P2 = FileConverter.Password2;

        [Fact]
        public void J1_20070723_gets_source_templates_and_revision_1()
        {
            // The converter under test starts from revision 0, so the revision-1 file is first
            // taken down a revision. Dropping Publication makes the upgrade recreate it. Close
            // must come before Files.Insert, which reopens the file by path, or the drop would not
            // reach the file.
            string path = Files.Win2007_1();
            new FileConverter20070723_1To20070723().Convert(path);
            VistaDBDatabase db = Files.Open(path, P1);
            db.DropTable("Publication");
            db.Close();
            // A MasterSource row seeded before the upgrade shows that adding SourceType and
            // TemplateData keeps existing rows and their Title.
            Files.Insert(path, P1, "MasterSource", new object[] { "ID", 1, "Title", "Census" });

            new FileConverter20070723To20070723_1().Convert(path);

            Assert.Contains("SourceType", Files.Columns(path, P1, "MasterSource"));
            Assert.Contains("TemplateData", Files.Columns(path, P1, "MasterSource"));
            Assert.Equal("Census", Files.Row(path, P1, "MasterSource", 1)["Title"]);
            Assert.Contains("Publication", Files.Tables(path, P1));
            // Settings come back as strings, so the revision is compared as the text "1", not the
            // number 1.
            Assert.Equal(new[] { "1" }, Files.Setting(path, P1, "FileRevision"));
        }

        [Fact]
        public void J2_20070723_1_loses_source_templates_and_revision_back_to_0()
        {
            string path = Files.Win2007_1();

            new FileConverter20070723_1To20070723().Convert(path);

            Assert.DoesNotContain("SourceType", Files.Columns(path, P1, "MasterSource"));
            Assert.DoesNotContain("TemplateData", Files.Columns(path, P1, "MasterSource"));
            Assert.Equal(new[] { "0" }, Files.Setting(path, P1, "FileRevision"));
        }

        [Fact]
        public void J3_20070723_1_to_20090330_moves_assertions_onto_facts()
        {
            string path = Files.Win2007_1();
            // Fact 1 prefers Assertion 10, and SourceLink 1 points at that assertion with
            // LinkTableID 0. After conversion the assertion's LinkedCounts of 3 sits on the fact
            // as SourceLinkedCounts, the Assertion table is empty, and the link reads LinkID 1,
            // LinkTableID 2.
            Files.Insert(path, P1, "Fact", new object[] { "ID", 1, "PreferredAssertionID", 10 });
            Files.Insert(path, P1, "Assertion", new object[] { "ID", 10, "FactID", 1, "LinkedCounts", 3 });
            Files.Insert(path, P1, "SourceLink", new object[] { "ID", 1, "LinkID", 10, "LinkTableID", 0 });

            new FileConverter20070723_1To20090330().Convert(path);

            // This converter also covers the later steps to 20090330, so the Place rename,
            // HistoryList and the version stamp from J5 appear here too.
            Assert.DoesNotContain("Geo1", Files.Columns(path, P1, "Place"));
            Assert.Contains("DisplayName", Files.Columns(path, P1, "Place"));
            Assert.Equal(3, Files.Row(path, P1, "Fact", 1)["SourceLinkedCounts"]);
            Assert.Empty(Files.Rows(path, P1, "Assertion"));
            var link = Files.Row(path, P1, "SourceLink", 1);
            Assert.Equal(1, link["LinkID"]);
            Assert.Equal(2, link["LinkTableID"]);
            Assert.Contains("HistoryList", Files.Tables(path, P1));
            Assert.Equal(new[] { "20090330" }, Files.Setting(path, P1, "FileVersion"));
            Assert.Equal(new[] { "0" }, Files.Setting(path, P1, "FileRevision"));
        }

        [Fact]
        public void J4_20090204_to_20090211_links_sources_to_facts_not_assertions()
        {
            string path = Files.Win2007_1();
            Files.Insert(path, P1, "Fact",
                new object[] { "ID", 1, "PreferredAssertionID", 10 },
                new object[] { "ID", 2, "PreferredAssertionID", 20 });
            // Each assertion carries its fact through FactID, so its LinkedCounts of 3 and 5 end
            // up on Facts 1 and 2.
            Files.Insert(path, P1, "Assertion",
                new object[] { "ID", 10, "FactID", 1, "LinkedCounts", 3 },
                new object[] { "ID", 20, "FactID", 2, "LinkedCounts", 5 });
            Files.Insert(path, P1, "SourceLink",
                new object[] { "ID", 1, "LinkID", 20, "LinkTableID", 0 },
                new object[] { "ID", 2, "LinkID", 99, "LinkTableID", 0 },
                new object[] { "ID", 3, "LinkID", 20, "LinkTableID", 1 });

            new FileConverter20090204To20090211().Convert(path);

            Assert.Equal(3, Files.Row(path, P1, "Fact", 1)["SourceLinkedCounts"]);
            Assert.Equal(5, Files.Row(path, P1, "Fact", 2)["SourceLinkedCounts"]);
            Assert.Empty(Files.Rows(path, P1, "Assertion"));
            // a link to an assertion goes to its fact; one to a missing assertion keeps its ID; others stay
            Assert.Equal(new object[] { 2, 2 }, new[] { Files.Row(path, P1, "SourceLink", 1)["LinkID"], Files.Row(path, P1, "SourceLink", 1)["LinkTableID"] });
            // The link to assertion 99, which does not exist, keeps LinkID 99, yet its LinkTableID
            // still changes from 0 to 2. Link 3 starts with LinkTableID 1 and is left entirely as
            // it was.
            Assert.Equal(new object[] { 99, 2 }, new[] { Files.Row(path, P1, "SourceLink", 2)["LinkID"], Files.Row(path, P1, "SourceLink", 2)["LinkTableID"] });
            Assert.Equal(new object[] { 20, 1 }, new[] { Files.Row(path, P1, "SourceLink", 3)["LinkID"], Files.Row(path, P1, "SourceLink", 3)["LinkTableID"] });
            Assert.Equal(new[] { "20090211" }, Files.Setting(path, P1, "FileVersion"));
        }

        [Fact]
        public void J5_20090211_to_20090330_adds_place_display_name_and_history()
        {
            string path = Files.Win2007_1();
            // A Place row seeded before the conversion checks that adding the DisplayName column
            // keeps the Name values.
            Files.Insert(path, P1, "Place", new object[] { "ID", 4, "Name", "Lyon" });

            new FileConverter20090211To20090330().Convert(path);

            Assert.Contains("DisplayName", Files.Columns(path, P1, "Place"));
            Assert.Equal("Lyon", Files.Row(path, P1, "Place", 4)["Name"]);
            // Asserted as an exact sequence, so the order in which HistoryList columns are created
            // matters as well as their names.
            Assert.Equal(new[] { "ID", "ObjectID", "ActionDescription", "HistoryDate", "ObjectType" }, Files.Columns(path, P1, "HistoryList"));
            Assert.Equal(new[] { "20090330" }, Files.Setting(path, P1, "FileVersion"));
        }

        [Fact]
        public void J6_20090330_to_20070723_1_moves_fact_dates_into_assertions()
        {
            string path = Files.Win2009();
            // Downgrade trace for Fact 7. AssertionDate1 100 becomes Date1, AssertionDate2 200
            // becomes Date2, AssertionPlaceID 4 becomes PlaceID, the text is copied, and
            // SourceLinkedCounts 2 becomes LinkedCounts. These go into a new Assertion with ID 7
            // and AssertionOrder 1, and the fact's PreferredAssertionID becomes 7.
            Files.Insert(path, P1, "Fact", new object[] { "ID", 7, "AssertionDate1", 100, "AssertionDate2", 200, "AssertionPlaceID", 4, "AssertionText", "born", "SourceLinkedCounts", 2 });
            Files.Insert(path, P1, "SourceLink", new object[] { "ID", 1, "LinkID", 7, "LinkTableID", 2 });
            Files.Insert(path, P1, "Publication", new object[] { "ID", 1, "Type", "Pedigree" });

            new FileConverter20090330To20070723_1().Convert(path);

            var assertion = Files.Row(path, P1, "Assertion", 7);
            Assert.Equal(new object[] { 7, 100, 200, 4, "born", 1, 2 },
                new[] { assertion["FactID"], assertion["Date1"], assertion["Date2"], assertion["PlaceID"], assertion["AssertionText"], assertion["AssertionOrder"], assertion["LinkedCounts"] });
            Assert.Equal(7, Files.Row(path, P1, "Fact", 7)["PreferredAssertionID"]);
            Assert.DoesNotContain("SourceLinkedCounts", Files.Columns(path, P1, "Fact"));
            // The reverse of J3. A link with LinkTableID 2 goes back to 0, and its LinkID 7 now
            // also matches the new assertion's ID.
            Assert.Equal(0, Files.Row(path, P1, "SourceLink", 1)["LinkTableID"]);
            Assert.Empty(Files.Rows(path, P1, "Publication"));
            Assert.DoesNotContain("HistoryList", Files.Tables(path, P1));
            Assert.DoesNotContain("DisplayName", Files.Columns(path, P1, "Place"));
            Assert.Contains("Geo1", Files.Columns(path, P1, "Place"));
            // The downgrade ends at 20070723 revision 1, not revision 0, so the version and the
            // revision settings are both checked.
            Assert.Equal(new[] { "20070723" }, Files.Setting(path, P1, "FileVersion"));
            Assert.Equal(new[] { "1" }, Files.Setting(path, P1, "FileRevision"));
        }

        [Fact]
        public void J7_20090330_to_20100406_adds_the_init_fact_type_and_stories()
        {
            // No rows are seeded. FactType 88 and Category 9 come only from the converter, so the
            // test fails if the converter skips inserting them.
            string path = Files.Win2009();

            new FileConverter20090330To20100406().Convert(path);

            var init = Files.Row(path, P1, "FactType", 88);
            Assert.Equal(new object[] { "Team Leader", "_INIT", 310 }, new[] { init["Name"], init["Tag"], init["FactClass"] });
            Assert.Equal("Stories", Files.Row(path, P1, "Category", 9)["Name"]);
            Assert.Contains("HistoryList", Files.Tables(path, P1));
            Assert.Equal(new[] { "20100406" }, Files.Setting(path, P1, "FileVersion"));
        }

        [Fact]
        public void J8_20100406_to_20090330_moves_the_init_fact_type_past_the_custom_ones()
        {
            string path = Files.Win2010();
            // The _INIT type sits at ID 88, and the highest custom type is 1004. The test name
            // describes moving it past the custom types, and here it is reinserted as 1005. Its
            // Name, ShortName and Abbreviation are rewritten, so the seeded "x" does not survive.
            Files.Insert(path, P1, "FactType",
                new object[] { "ID", 88, "Name", "x", "Tag", "_INIT" },
                new object[] { "ID", 1004, "Name", "Custom" });
            // Facts 1 and 2 use type 88 and must follow it to 1005. Fact 3 uses the custom 1004
            // and must keep it, which gives the ordered expectation 1005, 1005, 1004.
            Files.Insert(path, P1, "Fact",
                new object[] { "ID", 1, "FactTypeID", 88 },
                new object[] { "ID", 2, "FactTypeID", 88 },
                new object[] { "ID", 3, "FactTypeID", 1004 });

            new FileConverter20100406To20090330().Convert(path);

            Assert.DoesNotContain(Files.Rows(path, P1, "FactType"), r => (int)r["ID"] == 88);
            var moved = Files.Row(path, P1, "FactType", 1005);
            Assert.Equal(new object[] { "Team Leader", "Leader", "Team Leader" }, new[] { moved["Name"], moved["ShortName"], moved["Abbreviation"] });
            Assert.Equal(new object[] { 1005, 1005, 1004 }, Files.Rows(path, P1, "Fact").OrderBy(r => r["ID"]).Select(r => r["FactTypeID"]).ToArray());
            Assert.Equal(new[] { "20090330" }, Files.Setting(path, P1, "FileVersion"));
        }

        [Fact]
        public void J9_20100406_to_20110721_writes_dates_as_text_and_tokenizes_publications()
        {
            string path = Files.Win2010();
            // Fact date pairs become one text column. 100 and 200 give "100:200", a lone Date1 of
            // 300 gives "300", and a fact without dates gives null. All three facts belong to
            // Person 5 through LinkID.
            Files.Insert(path, P1, "Fact",
                new object[] { "ID", 1, "LinkID", 5, "FactTypeID", 1, "AssertionDate1", 100, "AssertionDate2", 200, "AssertionText", "t" },
                new object[] { "ID", 2, "LinkID", 5, "AssertionDate1", 300 },
                new object[] { "ID", 3, "LinkID", 5 });
            // Person dates follow the same rule. BirthDate1 400 alone gives "400", death 500 and
            // 600 give "500:600", and a marriage never set stays null.
            Files.Insert(path, P1, "Person", new object[] { "ID", 5, "Name", "Ann", "BirthDate1", 400, "DeathDate1", 500, "DeathDate2", 600 });
            // Publication type names are tokenized in both the Type column and the Xml blob, which
            // is UTF-16 text. A name the converter maps, such as "Descendant Chart" or "Tableau
            // d'ascendance", becomes its token. "Arbre de Noël" stays as written in both places.
            Files.Insert(path, P1, "Publication", new object[] { "ID", 1, "Type", "Arbre de Noël",
                "Xml", Encoding.Unicode.GetBytes("<Publication><Type>Tableau d'ascendance</Type></Publication>") },
                new object[] { "ID", 2, "Type", "Descendant Chart", "Xml", Encoding.Unicode.GetBytes("<Publication><Type>Arbre de Noël</Type></Publication>") });

            new FileConverter20100406To20110721().Convert(path);

            Assert.Equal(new object[] { "100:200", "300", null }, Files.Rows(path, P2, "Fact").OrderBy(r => r["ID"]).Select(r => r["Date"]).ToArray());
            Assert.Equal("t", Files.Row(path, P2, "Fact", 1)["Text"]);
            var person = Files.Row(path, P2, "Person", 5);
            Assert.Equal(new object[] { "Ann", "400", "500:600", null }, new[] { person["Name"], person["BirthDate"], person["DeathDate"], person["MarriageDate"] });
            Assert.Equal(new[] { "_DEST", "_ORIG", "_ORDI" }, new[] { 89, 90, 91 }.Select(id => Files.Row(path, P2, "FactType", id)["Tag"]).ToArray());
            var publication = Files.Row(path, P2, "Publication", 1);
            Assert.Equal("Arbre de Noël", publication["Type"]);
            Assert.Contains("<Type>Pedigree</Type>", Encoding.Unicode.GetString((byte[])publication["Xml"]));
            publication = Files.Row(path, P2, "Publication", 2);
            Assert.Equal("Descendant", publication["Type"]);
            Assert.Equal("<Publication><Type>Arbre de Noël</Type></Publication>", Encoding.Unicode.GetString((byte[])publication["Xml"]));
            Assert.Contains("ExternalID", Files.Columns(path, P2, "SourceLink"));
            Assert.Contains("UpdateDate", Files.Columns(path, P2, "Repository"));
            Assert.Equal(new[] { "ItemID", "TableID", "DeleteDate" }, Files.Columns(path, P2, "Deleted"));
            Assert.Equal(new[] { "20110721" }, Files.Setting(path, P2, "FileVersion"));
            // Opening with the old password must throw VistaDBException, which shows the
            // conversion also changed the file's password to P2.
            Assert.Throws<VistaDBException>(() => Files.Open(path, P1));
        }

        [Fact]
        public void J10_20110721_to_20100406_reads_text_dates_back_and_moves_the_new_fact_types()
        {
            string path = Files.Win2012();
            // The new type at 89 collides with the 20100406 range and is moved one past the
            // highest custom ID, 1003, to 1004. Fact 1 follows it to 1004, and the custom 1003 on
            // Fact 2 stays.
            Files.Insert(path, P2, "FactType",
                new object[] { "ID", 89, "Name", "Destination" },
                new object[] { "ID", 1003, "Name", "Custom" });
            // Text dates are split back. "100:200" gives 100 and 200, and "300" gives 300 with a
            // second date of 0, not null. The fields Date, PlaceID and Text return to their
            // Assertion-prefixed names.
            Files.Insert(path, P2, "Fact",
                new object[] { "ID", 1, "FactTypeID", 89, "Date", "100:200", "PlaceID", 4, "Text", "t" },
                new object[] { "ID", 2, "FactTypeID", 1003, "Date", "300" });
            Files.Insert(path, P2, "Person", new object[] { "ID", 5, "Name", "Ann", "BirthDate", "400", "DeathDate", "500:600" });
            // UpdateDate is given a value so the test checks that the column is dropped even when
            // it holds data. Repository must come back with exactly its older six columns, in
            // order.
            Files.Insert(path, P2, "Repository", new object[] { "ID", 1, "Name", "Archives", "UpdateDate", DateTime.Now });

            new FileConverter20110721To20100406().Convert(path);

            Assert.Equal("Destination", Files.Row(path, P1, "FactType", 1004)["Name"]);
            var fact = Files.Row(path, P1, "Fact", 1);
            Assert.Equal(new object[] { 1004, 100, 200, 4, "t" }, new[] { fact["FactTypeID"], fact["AssertionDate1"], fact["AssertionDate2"], fact["AssertionPlaceID"], fact["AssertionText"] });
            fact = Files.Row(path, P1, "Fact", 2);
            Assert.Equal(new object[] { 1003, 300, 0 }, new[] { fact["FactTypeID"], fact["AssertionDate1"], fact["AssertionDate2"] });
            var person = Files.Row(path, P1, "Person", 5);
            Assert.Equal(new object[] { "Ann", 400, 0, 500, 600 }, new[] { person["Name"], person["BirthDate1"], person["BirthDate2"], person["DeathDate1"], person["DeathDate2"] });
            Assert.Equal(new[] { "ID", "Name", "Contact", "Address", "Phone", "Email" }, Files.Columns(path, P1, "Repository"));
            Assert.DoesNotContain("CreateDate", Files.Columns(path, P1, "Relationship"));
            Assert.DoesNotContain("Deleted", Files.Tables(path, P1));
            Assert.DoesNotContain("Cache", Files.Tables(path, P1));
            // The version is read with P1, so this step also sets the password back to the
            // 20100406 one.
            Assert.Equal(new[] { "20100406" }, Files.Setting(path, P1, "FileVersion"));
        }

        [Fact]
        public void J11_20110721_to_20110721_1_adds_web_links_status_and_private_media()
        {
            string path = Files.Win2012();
            // Revision 1 tokenizes publication types as well, so "Descendant Chart" becomes
            // "Descendant" here, just as in J9.
            Files.Insert(path, P2, "Publication", new object[] { "ID", 1, "Type", "Descendant Chart" });

            new FileConverter20110721To20110721_1().Convert(path);

            Assert.Contains("Status", Files.Columns(path, P2, "Fact"));
            Assert.Contains("IsPrivate", Files.Columns(path, P2, "MediaFile"));
            Assert.Equal(new[] { "ID", "LinkID", "LinkTableID", "Title", "Url", "CreateDate", "UpdateDate" }, Files.Columns(path, P2, "WebLink"));
            Assert.Equal("Descendant", Files.Row(path, P2, "Publication", 1)["Type"]);
            Assert.Equal(new[] { "1" }, Files.Setting(path, P2, "FileRevision"));
        }

        [Fact]
        public void J12_20110721_1_to_20110721_removes_what_revision_1_added()
        {
            string path = Files.Win2012();
            // The file is raised to revision 1 first, so the Status, IsPrivate and WebLink
            // additions exist for the downgrade to remove. The Fact row is seeded after the
            // upgrade because Status does not exist before it.
            new FileConverter20110721To20110721_1().Convert(path);
            Files.Insert(path, P2, "Fact", new object[] { "ID", 1, "Status", "proven", "Text", "t" });

            new FileConverter20110721_1To20110721().Convert(path);

            Assert.DoesNotContain("WebLink", Files.Tables(path, P2));
            Assert.DoesNotContain("Status", Files.Columns(path, P2, "Fact"));
            // Dropping Status must leave the other Fact columns and their values, checked here
            // through Text.
            Assert.Equal("t", Files.Row(path, P2, "Fact", 1)["Text"]);
            Assert.DoesNotContain("IsPrivate", Files.Columns(path, P2, "MediaFile"));
            Assert.Equal(new[] { "0" }, Files.Setting(path, P2, "FileRevision"));
        }

        [Fact]
        public void J17_report_names_in_any_language_map_to_one_token()
        {
            // A localized display name maps to the ChartReportType enum, and an unknown name gives
            // Undefined rather than throwing.
            Assert.Equal(FileConverter20100406To20110721.ChartReportType.Pedigree, FileConverter20100406To20110721.MapDisplayableType("Standard Vorfahrentafel"));
            Assert.Equal(FileConverter20100406To20110721.ChartReportType.Undefined, FileConverter20100406To20110721.MapDisplayableType("No such chart"));
            Assert.Equal("Kinship", FileConverter20100406To20110721.TokenizePublicationType("Rapport de parenté"));
            // A value that is already a token comes back unchanged, and an unknown name gives
            // null, not Undefined as in MapDisplayableType.
            Assert.Equal("Fan360", FileConverter20100406To20110721.TokenizePublicationType("Fan360"));
            Assert.Null(FileConverter20100406To20110721.TokenizePublicationType("No such chart"));
        }

        [Fact]
        public void AppendColumns_adds_only_the_missing_columns_and_keeps_the_rows()
        {
            string path = Files.Win2012();
            Files.Insert(path, P2, "Category", new object[] { "ID", 1, "Name", "Family" });
            VistaDBDatabase db = Files.Open(path, P2);

            // Name already exists, so it is skipped, and only Color is appended after the existing
            // columns. The expected order shows Win2012 files already have CreateDate and
            // UpdateDate in Category.
            new VistaDBTable(db, "Category").AppendColumns(
                new VistaDBNewColumn("Name", VistaDBType.Varchar, 10, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Color", VistaDBType.Int32, 0, 0, false, false, false, false, false, false));
            // Close is what writes the change to the file that Files.Columns and Files.Row reopen
            // afterwards.
            db.Close();

            Assert.Equal(new[] { "ID", "Name", "CreateDate", "UpdateDate", "Color" }, Files.Columns(path, P2, "Category"));
            Assert.Equal("Family", Files.Row(path, P2, "Category", 1)["Name"]);
        }
    }
}
