/*
 * Converts a DDA database file from format 20110721 revision 0 down to format 20100406, working on
 * the open Database the whole time. Convert first drops two tables and eight triggers. It then
 * gives fact types 89, 90 and 91 new IDs above 1000 and repoints their facts. Next it rebuilds
 * Person and Fact by copying each row into TEMP tables, where every date string becomes two
 * integers. Finally it drops bookkeeping columns from many tables, packs the file and stamps the
 * target version. The fact type step must run before the Fact copy, so that the copied rows
 * already carry the new type IDs.
 */
using System;
using VistaDB;

namespace VELBELIO.Data.DB.DDA
{
    public class FileConverter20110721To20100406 : DdaFileConverter
    {
        /// <summary>
        /// The format this converter accepts is version 20110721, revision 0.
        /// </summary>
        public override FileDescriptor Source
        {
            get { return new FileDescriptor(20110721, 0); }
        }

        /// <summary>
        /// The target version, 20100406, is lower than the source version, so this converter moves
        /// a file backwards.
        /// </summary>
        public override FileDescriptor Target
        {
            get { return new FileDescriptor(20100406, 0); }
        }

        /// <summary>
        /// Password2 opens the file here and is also the first password handed to PackDatabase at
        /// the end.
        /// </summary>
        public override string ConverterPassword
        {
            get { return Password2; }
        }

        public override void Convert(string filename)
        {
            // Open sets Database, which every later step uses; the Close call at the end ends this
            // session.
            Open(filename, ConverterPassword);

            // Both tables are dropped together with their data, and nothing later in Convert
            // recreates them.
            Database.DropTableInstantly("Deleted");
            Database.DropTableInstantly("Cache");

            // Each table is opened only long enough to drop its insert and delete triggers, then
            // closed; the same table objects are reused later for Open or AlterTable.
            VistaDBTable sourceTable = new VistaDBTable(Database, "MasterSource");
            sourceTable.Open();
            sourceTable.DropTrigger("TRIGGER_MasterSource_INSERT");
            sourceTable.DropTrigger("TRIGGER_MasterSource_DELETE");
            sourceTable.Close();

            VistaDBTable personTable = new VistaDBTable(Database, "Person");
            personTable.Open();
            personTable.DropTrigger("TRIGGER_Person_INSERT");
            personTable.DropTrigger("TRIGGER_Person_DELETE");
            personTable.Close();

            VistaDBTable mediaTable = new VistaDBTable(Database, "MediaFile");
            mediaTable.Open();
            mediaTable.DropTrigger("TRIGGER_MediaFile_INSERT");
            mediaTable.DropTrigger("TRIGGER_MediaFile_DELETE");
            mediaTable.Close();

            VistaDBTable repositoryTable = new VistaDBTable(Database, "Repository");
            repositoryTable.Open();
            repositoryTable.DropTrigger("TRIGGER_Repository_INSERT");
            repositoryTable.DropTrigger("TRIGGER_Repository_DELETE");
            repositoryTable.Close();

            // remove unbound columns from these tables...
            VistaDBTable sourceLinkTable = new VistaDBTable(Database, "SourceLink");
            // The three column drops are grouped between AlterTable and AlterTableFinalize(true),
            // the same pattern used for every column removal below.
            sourceLinkTable.AlterTable();
            sourceLinkTable.DropColumn("UpdateDate");
            sourceLinkTable.DropColumn("CreateDate");
            sourceLinkTable.DropColumn("ExternalID");
            sourceLinkTable.AlterTableFinalize(true);

            // Update to new fact types...
            VistaDBTable fTypeTable = new VistaDBTable(Database, "FactType");
            fTypeTable.Open();

            // The Fact table object is created here but opened only after the scan for the highest
            // fact type ID.
            VistaDBTable factTable = new VistaDBTable(Database, "Fact");

            // find the last ID
            fTypeTable.ClearFilter();
            // Only fact types with ID 1000 or higher are scanned, so lastID ends as the largest
            // such ID, or stays 1000 if none exist. Example: IDs 1000, 1003 and 1007 leave lastID
            // at 1007.
            fTypeTable.SetFilter("ID >= 1000");
            fTypeTable.First();
            int lastID = 1000;
            int currID = 0;
            while (!fTypeTable.EndOfSet())
            {
                currID = fTypeTable.GetInt32("ID");
                if (currID > lastID)
                    lastID = currID;
                fTypeTable.Next();
            }

            // for each new fact type
            var newTypes = new[]
            { 
                new { ID = 89, ShortLabel = Properties.Resources.FactLabel__DEST_Short, AbbrevLabel = Properties.Resources.FactLabel__DEST_Abbrev },
                new { ID = 90, ShortLabel = Properties.Resources.FactLabel__ORIG_Short, AbbrevLabel = Properties.Resources.FactLabel__ORIG_Abbrev },
                new { ID = 91, ShortLabel = Properties.Resources.FactLabel__ORDI_Short, AbbrevLabel = Properties.Resources.FactLabel__ORDI_Abbrev },
            };

            factTable.Open();
            // lastID rises once per entry whether or not a matching row exists. Continuing the
            // example, type 89 becomes 1008, 90 becomes 1009 and 91 becomes 1010.
            foreach (var fTypeInfo in newTypes)
            {
                // move the legacy fact type...
                lastID++;
                fTypeTable.ClearFilter();
                fTypeTable.SetFilter("ID = " + fTypeInfo.ID);
                if (!fTypeTable.EndOfSet())
                {
                    // The matching fact type row is rewritten in place: it takes the new ID and
                    // the short and abbreviated labels read from the resources.
                    fTypeTable.PutInt32("ID", lastID);
                    fTypeTable.PutString("ShortName", fTypeInfo.ShortLabel);
                    fTypeTable.PutString("Abbreviation", fTypeInfo.AbbrevLabel);
                    fTypeTable.Post();
                }

                // Each fact whose FactTypeID is the old ID is moved to the new ID, so the facts
                // follow their relabelled type.
                factTable.ClearFilter();
                factTable.ActiveIndex = "Fact_ID_IDX";
                factTable.SetFilter("FactTypeID = " + fTypeInfo.ID);
                factTable.First();
                while (!factTable.EndOfSet())
                {
                    factTable.PutInt32("FactTypeID", lastID);
                    factTable.Post();
                    factTable.Next();
                }
            }

            // fTypeTable is closed here, but the same object is used again at the end to drop its
            // columns.
            fTypeTable.Close();
            factTable.Close();

            // update the people table...
            VistaDBTable newPersonTable = new VistaDBTable(Database, "TEMP_Person");
            // TEMP_Person repeats the old Person columns, except that BirthDate, DeathDate and
            // MarriageDate each become two Int32 columns, Date1 and Date2. ID is the only column
            // created with true as the last argument.
            newPersonTable.CreateNew();
            newPersonTable.CreateColumn("ID", VistaDBType.Int32, 0, true);
            newPersonTable.CreateColumn("PersonGUID", VistaDBType.Varchar, 40, false);
            newPersonTable.CreateColumn("Private", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("Name", VistaDBType.Varchar, 475, false);
            newPersonTable.CreateColumn("LastNameFirst", VistaDBType.Varchar, 475, false);
            newPersonTable.CreateColumn("NameFactID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("Sex", VistaDBType.Varchar, 10, false);
            newPersonTable.CreateColumn("SexFactID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("BirthDate1", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("BirthDate2", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("BirthPlace", VistaDBType.Varchar, 1001, false);
            newPersonTable.CreateColumn("BirthPlaceID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("BirthFactID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("DeathDate1", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("DeathDate2", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("DeathPlace", VistaDBType.Varchar, 1001, false);
            newPersonTable.CreateColumn("DeathPlaceID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("DeathFactID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("MarriageDate1", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("MarriageDate2", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("MarriagePlace", VistaDBType.Varchar, 1001, false);
            newPersonTable.CreateColumn("MarriagePlaceID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("MarriageFactID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("PreferredRelID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("PreferredChildRelID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("PreferredMediaFileID", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("MediaLinkedCounts", VistaDBType.Int32, 0, false);
            newPersonTable.CreateColumn("LinkedCounts", VistaDBType.Int32, 0, false);
            newPersonTable.CreateFinalize();

            // The old Person table is reopened with its filter and scope cleared, so the walk from
            // First to EndOfSet visits every row.
            personTable.Open();
            personTable.ClearFilter();
            personTable.ClearScope();
            personTable.First();
            while (!personTable.EndOfSet())
            {
                // Each source row becomes one inserted and posted row, copied column by column;
                // only the three date strings are transformed.
                newPersonTable.Insert();
                newPersonTable.PutInt32("ID", personTable.GetInt32("ID"));
                newPersonTable.PutString("PersonGUID", personTable.GetString("PersonGUID"));
                newPersonTable.PutInt32("Private", personTable.GetInt32("Private"));
                newPersonTable.PutString("Name", personTable.GetString("Name"));
                newPersonTable.PutString("LastNameFirst", personTable.GetString("LastNameFirst"));
                newPersonTable.PutInt32("NameFactID", personTable.GetInt32("NameFactID"));
                newPersonTable.PutString("Sex", personTable.GetString("Sex"));
                newPersonTable.PutInt32("SexFactID", personTable.GetInt32("SexFactID"));
                int date1, date2;
                // A birth date of "1850:1855" gives BirthDate1 = 1850 and BirthDate2 = 1855, while
                // "1850" gives 1850 and 0.
                DecodeDate(personTable.GetString("BirthDate"), out date1, out date2);
                newPersonTable.PutInt32("BirthDate1", date1);
                newPersonTable.PutInt32("BirthDate2", date2);
                newPersonTable.PutString("BirthPlace", personTable.GetString("BirthPlace"));
                newPersonTable.PutInt32("BirthPlaceID", personTable.GetInt32("BirthPlaceID"));
                newPersonTable.PutInt32("BirthFactID", personTable.GetInt32("BirthFactID"));
                DecodeDate(personTable.GetString("DeathDate"), out date1, out date2);
                newPersonTable.PutInt32("DeathDate1", date1);
                newPersonTable.PutInt32("DeathDate2", date2);
                newPersonTable.PutString("DeathPlace", personTable.GetString("DeathPlace"));
                newPersonTable.PutInt32("DeathPlaceID", personTable.GetInt32("DeathPlaceID"));
                newPersonTable.PutInt32("DeathFactID", personTable.GetInt32("DeathFactID"));
                DecodeDate(personTable.GetString("MarriageDate"), out date1, out date2);
                newPersonTable.PutInt32("MarriageDate1", date1);
                newPersonTable.PutInt32("MarriageDate2", date2);
                newPersonTable.PutString("MarriagePlace", personTable.GetString("MarriagePlace"));
                newPersonTable.PutInt32("MarriagePlaceID", personTable.GetInt32("MarriagePlaceID"));
                newPersonTable.PutInt32("MarriageFactID", personTable.GetInt32("MarriageFactID"));
                newPersonTable.PutInt32("PreferredRelID", personTable.GetInt32("PreferredRelID"));
                newPersonTable.PutInt32("PreferredChildRelID", personTable.GetInt32("PreferredChildRelID"));
                newPersonTable.PutInt32("PreferredMediaFileID", personTable.GetInt32("PreferredMediaFileID"));
                newPersonTable.PutInt32("MediaLinkedCounts", personTable.GetInt32("MediaLinkedCounts"));
                newPersonTable.PutInt32("LinkedCounts", personTable.GetInt32("LinkedCounts"));
                newPersonTable.Post();
                personTable.Next();
            }
            personTable.Close();

            // The old table is dropped only after the copy finishes and before the rename, so the
            // name Person is free for TEMP_Person to take.
            Database.DropTableInstantly("Person");
            newPersonTable.RenameTable("Person");

            // update the fact table...
            VistaDBTable newFactTable = new VistaDBTable(Database, "TEMP_Fact");
            // TEMP_Fact replaces the old Date column with AssertionDate1 and AssertionDate2, and
            // takes PlaceID as AssertionPlaceID and Text as AssertionText. ID is again the only
            // column created with true as the last argument.
            newFactTable.CreateNew();
            newFactTable.CreateColumn("ID", VistaDBType.Int32, 0, true);
            newFactTable.CreateColumn("LinkID", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("LinkTableID", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("FactTypeID", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("Private", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("Preferred", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("PreferredAssertionID", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("AssertionDate1", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("AssertionDate2", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("AssertionPlaceID", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("AssertionText", VistaDBType.Varchar, 1001, false);
            newFactTable.CreateColumn("AssertionPrivate", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("MediaLinkedCounts", VistaDBType.Int32, 0, false);
            newFactTable.CreateColumn("SourceLinkedCounts", VistaDBType.Int32, 0, false);
            newFactTable.CreateFinalize();

            // By this point the rows carry the FactTypeIDs already changed by the remapping loop
            // above.
            factTable.Open();
            factTable.ClearFilter();
            factTable.ClearScope();
            factTable.First();
            while (!factTable.EndOfSet())
            {
                newFactTable.Insert();
                newFactTable.PutInt32("ID", factTable.GetInt32("ID"));
                newFactTable.PutInt32("LinkID", factTable.GetInt32("LinkID"));
                newFactTable.PutInt32("LinkTableID", factTable.GetInt32("LinkTableID"));
                newFactTable.PutInt32("FactTypeID", factTable.GetInt32("FactTypeID"));
                newFactTable.PutInt32("Private", factTable.GetInt32("Private"));
                newFactTable.PutInt32("Preferred", factTable.GetInt32("Preferred"));
                int date1, date2;
                // The fact's Date string is split into two integers in the same way as the Person
                // dates.
                DecodeDate(factTable.GetString("Date"), out date1, out date2);
                newFactTable.PutInt32("AssertionDate1", date1);
                newFactTable.PutInt32("AssertionDate2", date2);
                newFactTable.PutInt32("AssertionPlaceID", factTable.GetInt32("PlaceID"));
                newFactTable.PutString("AssertionText", factTable.GetString("Text"));
                newFactTable.PutInt32("MediaLinkedCounts", factTable.GetInt32("MediaLinkedCounts"));
                newFactTable.PutInt32("SourceLinkedCounts", factTable.GetInt32("SourceLinkedCounts"));
                newFactTable.Post();
                factTable.Next();
            }
            factTable.Close();

            // The same drop-then-rename order is used as for Person, after which the new Fact
            // table object is closed.
            Database.DropTableInstantly("Fact");
            newFactTable.RenameTable("Fact");
            newFactTable.Close();

            // remove unbound columns from other tables...
            VistaDBTable categoryTable = new VistaDBTable(Database, "Category");
            // The remaining tables lose UpdateDate and CreateDate, except that HistoryList and
            // Task lose only UpdateDate and FactType also loses SentenceFormat.
            categoryTable.AlterTable();
            categoryTable.DropColumn("UpdateDate");
            categoryTable.DropColumn("CreateDate");
            categoryTable.AlterTableFinalize(true);
            VistaDBTable childTable = new VistaDBTable(Database, "ChildRelationship");
            childTable.AlterTable();
            childTable.DropColumn("UpdateDate");
            childTable.DropColumn("CreateDate");
            childTable.AlterTableFinalize(true);
            // This reuses the FactType object that was closed after the remapping.
            fTypeTable.AlterTable();
            fTypeTable.DropColumn("UpdateDate");
            fTypeTable.DropColumn("CreateDate");
            fTypeTable.DropColumn("SentenceFormat");
            fTypeTable.AlterTableFinalize(true);
            VistaDBTable fcrTable = new VistaDBTable(Database, "FileCategoryRel");
            fcrTable.AlterTable();
            fcrTable.DropColumn("UpdateDate");
            fcrTable.DropColumn("CreateDate");
            fcrTable.AlterTableFinalize(true);
            VistaDBTable hlTable = new VistaDBTable(Database, "HistoryList");
            hlTable.AlterTable();
            hlTable.DropColumn("UpdateDate");
            hlTable.AlterTableFinalize(true);
            // sourceTable, mediaTable and repositoryTable are the same objects whose triggers were
            // dropped at the start.
            sourceTable.AlterTable();
            sourceTable.DropColumn("UpdateDate");
            sourceTable.DropColumn("CreateDate");
            sourceTable.AlterTableFinalize(true);
            mediaTable.AlterTable();
            mediaTable.DropColumn("UpdateDate");
            mediaTable.DropColumn("CreateDate");
            mediaTable.AlterTableFinalize(true);
            VistaDBTable mediaLinkTable = new VistaDBTable(Database, "MediaLink");
            mediaLinkTable.AlterTable();
            mediaLinkTable.DropColumn("UpdateDate");
            mediaLinkTable.DropColumn("CreateDate");
            mediaLinkTable.AlterTableFinalize(true);
            VistaDBTable placeTable = new VistaDBTable(Database, "Place");
            placeTable.AlterTable();
            placeTable.DropColumn("UpdateDate");
            placeTable.DropColumn("CreateDate");
            placeTable.AlterTableFinalize(true);
            VistaDBTable relTable = new VistaDBTable(Database, "Relationship");
            relTable.AlterTable();
            relTable.DropColumn("UpdateDate");
            relTable.DropColumn("CreateDate");
            relTable.AlterTableFinalize(true);
            repositoryTable.AlterTable();
            repositoryTable.DropColumn("UpdateDate");
            repositoryTable.DropColumn("CreateDate");
            repositoryTable.AlterTableFinalize(true);
            VistaDBTable settingTable = new VistaDBTable(Database, "Setting");
            settingTable.AlterTable();
            settingTable.DropColumn("UpdateDate");
            settingTable.DropColumn("CreateDate");
            settingTable.AlterTableFinalize(true);
            VistaDBTable srcTable = new VistaDBTable(Database, "Source");
            srcTable.AlterTable();
            srcTable.DropColumn("UpdateDate");
            srcTable.DropColumn("CreateDate");
            srcTable.AlterTableFinalize(true);
            VistaDBTable taskTable = new VistaDBTable(Database, "Task");
            taskTable.AlterTable();
            taskTable.DropColumn("UpdateDate");
            taskTable.AlterTableFinalize(true);
            VistaDBTable taskCatTable = new VistaDBTable(Database, "TaskCategory");
            taskCatTable.AlterTable();
            taskCatTable.DropColumn("UpdateDate");
            taskCatTable.DropColumn("CreateDate");
            taskCatTable.AlterTableFinalize(true);
            VistaDBTable taskCatRelTable = new VistaDBTable(Database, "TaskCategoryRel");
            taskCatRelTable.AlterTable();
            taskCatRelTable.DropColumn("UpdateDate");
            taskCatRelTable.DropColumn("CreateDate");
            taskCatRelTable.AlterTableFinalize(true);

            // PackDatabase rewrites the whole file. It receives Password2 and Password1 as its two
            // passwords, CypherType.None for both, and the open database's own case sensitivity
            // and locale.
            Database.PackDatabase(Password2, CypherType.None, Password1, 
                CypherType.None, Database.CaseSensitive, Database.Locale, false);
            // The file version is stamped only after every schema change, so the file then matches
            // Target.
            Database.UpdateFileVersion(20100406);
            Close();
        }

        /// <summary>
        /// The function turns a stored date string into two integers, both starting at 0. A null or
        /// empty string gives (0, 0), and a plain integer n gives (n, 0). For "a:b" each side is
        /// parsed separately, and a side that fails to parse stays 0 because TryParse writes 0 on
        /// failure, so "abc:12" gives (0, 12). Any other form, such as "1:2:3" or plain text, gives
        /// (0, 0), because the failed first TryParse has already reset date1.
        /// </summary>
        private static void DecodeDate(string encoded, out int date1, out int date2)
        {
            date1 = date2 = 0;
            if (string.IsNullOrEmpty(encoded))
                return;
            if (int.TryParse(encoded, out date1)) // old value was a single date
                return;
            string[] parts = encoded.Split(new [] { ':' });
            if (parts.Length == 2) // old value was range, encoded as "start:end"
            {
                int.TryParse(parts[0], out date1);
                int.TryParse(parts[1], out date2);
            }
        }
    }
}
