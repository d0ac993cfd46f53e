/*
 * Upgrades and downgrades an older VistaDB file format between numbered versions and revisions by
 * editing its tables in place. DdaFileConverter supplies opening (exclusive, no cipher) and
 * closing. Each subclass declares Source and Target descriptors and does its work in
 * Convert(filename): open with the converter password, alter tables and rows, stamp the new
 * version or revision into the file, then close. Some converters also expose an internal Convert
 * that takes an already open database, so FileConverter20070723_1To20090330 can chain two upgrades
 * on one connection; that entry point neither stamps the version nor closes, leaving both to the
 * caller.
 */
using System;
using System.Collections.Generic;
using VistaDB;
using VELBELIO.Data.NextDB.Converters;

namespace VELBELIO.Data.DB.DDA
{ 
	public abstract class DdaFileConverter : FileConverter 
	{
        /// <summary>
        /// The open file all conversions work on; Open sets it and Close clears it, while the
        /// internal chaining entry points assign a database that another converter opened.
        /// </summary>
        protected VistaDBDatabase Database;

		#region Protected methods

		protected void Close()
		{
            // Requires a prior Open or an assigned Database; the field is then nulled, so any
            // later use of this converter needs a fresh Open.
            Database.Close();

            Database = null;
        }
		
		protected void Open( string filename, string password )
		{
            // DatabaseName repeats the file name given to the constructor; exclusive mode keeps
            // other users off the file while its schema is changed.
            Database = new VistaDBDatabase(filename)
            {
                DatabaseName = filename,

                Password = password,

                Cypher = CypherType.None,

                Exclusive = true
            };

            Database.Connect();
        }

        protected override bool FixFile(string filename)
        {
            // This family of converters reports that it cannot repair a file by returning false.
            return false;
        }

        #endregion
    }

    //
    // 20070723
    //


    public class FileConverter20070723To20070723_1 : DdaFileConverter
    {
        /// <summary>
        /// Source and Target are (version, revision) pairs; this converter only raises the revision
        /// of a 20070723 file from 0 to 1.
        /// </summary>
        public override FileDescriptor Source { get { return new FileDescriptor(20070723, 0); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20070723, 1); } }

        public override string ConverterPassword { get { return Password1; } }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            // MasterSource gains the SourceType and TemplateData columns, which the reverse
            // converter drops again.
            VistaDBTable table = new VistaDBTable(Database, "MasterSource");

            table.AppendColumns(new VistaDBNewColumn("SourceType", VistaDBType.Int, 0, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("TemplateData", VistaDBType.VarBinary, 0, 0, false, false, false, false, false, false));

            table = new VistaDBTable(Database, "Publication");

            // The Publication table is created only when missing, so running the upgrade on a file
            // that already has it keeps its rows.
            if (!Database.IsTableExist("Publication"))
            {
                table.CreateNew();

                table.CreateColumn("ID", VistaDBType.Int, 0, 0, true, false, false, false, false, false);
                table.CreateColumn("Category", VistaDBType.Int, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("Type", VistaDBType.NChar, 100, 0, false, false, false, false, false, false);
                table.CreateColumn("Name", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false);
                table.CreateColumn("Attributes", VistaDBType.Int, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("Context", VistaDBType.Int, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("Size", VistaDBType.Int, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("Xml", VistaDBType.VarBinary, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("ModifyDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false);

                table.CreateFinalize();

                // ID gets a unique active index and Type gets a master index.
                table.CreateIndex("Publication_ID_IDX", "ID", VDBIndexOption.ActiveUnique, false, 0);

                table.CreateIndex("Publication_Type_IDX", "Type", VDBIndexOption.Master, false, 0);
            }

            // Only the revision changes; the version number stays 20070723.
            Database.UpdateFileRevision(1);

            Close();
        }
    }

    public class FileConverter20070723_1To20070723 : DdaFileConverter
    {
        public override FileDescriptor Source { get { return new FileDescriptor(20070723, 1); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20070723, 0); } }

        public override string ConverterPassword { get { return Password1; } }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            // This is the reverse of the revision 0 to 1 upgrade for MasterSource; the Publication
            // table is left in place.
            VistaDBTable table = new VistaDBTable(Database, "MasterSource");

            // Column drops are grouped between AlterTable and AlterTableFinalize, the pattern used
            // for every column removal in this file.
            table.AlterTable();

            table.DropColumn("TemplateData");

            table.DropColumn("SourceType");

            table.AlterTableFinalize(true);

            Database.UpdateFileRevision(0);

            Close();
        }
    }
    
    public class FileConverter20070723_1To20090330 : DdaFileConverter
    {
        public override FileDescriptor Source { get { return new FileDescriptor(20070723, 1); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20090330, 0); } }

        public override string ConverterPassword { get { return Password1; } }

        public override void Convert(string filename)
        {
           Open(filename, ConverterPassword);

            // Drops the eight location columns of Place, which the downgrade from 20090330 adds
            // back empty.
            VistaDBTable table = new VistaDBTable(Database, "Place");

            table.AlterTable();

            table.DropColumn("Geo1");

            table.DropColumn("Geo2");

            table.DropColumn("Geo3");

            table.DropColumn("Geo4");

            table.DropColumn("Country");

            table.DropColumn("Code");

            table.DropColumn("Latitude");

            table.DropColumn("Longitude");

            table.AlterTableFinalize(true);

            // The two intermediate upgrades run in order on the same open connection, 20090204 to
            // 20090211 and then 20090211 to 20090330; neither stamps a version, so the version is
            // set once below.
            FileConverter20090204To20090211 fcrTo20090211 = new FileConverter20090204To20090211();

            fcrTo20090211.Convert(Database);

            FileConverter20090211To20090330 fcrTo20090330 =new FileConverter20090211To20090330();

            fcrTo20090330.Convert(Database);

            // Both version and revision are written because the source had revision 1 and the
            // target has revision 0.
            Database.UpdateFileVersion(20090330);

            Database.UpdateFileRevision(0);

            Close();
        }
    }

    //
    // 20070723_1   20090330
    //

    public class FileConverter20090204To20090211 : DdaFileConverter
    {
        public override FileDescriptor Source { get { return new FileDescriptor(20090204, 0); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20090211, 0); } }

        public override string ConverterPassword { get { return Password1; } }

        /// <summary>
        /// Runs the upgrade on a database the caller has already opened, without stamping a version
        /// or closing it.
        /// </summary>
        internal void Convert(VistaDBDatabase database)
        {
            Database = database;

            this.InnerConvert();
        }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            InnerConvert();

            Database.UpdateFileVersion(20090211);

            Database.UpdateFileRevision(0);

            Close();
        }

        private void InnerConvert()
        {
            // Fact gains SourceLinkedCounts, which is filled from the LinkedCounts of each fact's
            // preferred assertion before the assertions are removed.
            VistaDBTable factT = new VistaDBTable(Database, "Fact");

            factT.AppendColumns(new VistaDBNewColumn("SourceLinkedCounts", VistaDBType.Int, 0, 0, false, false, false, false, false, false));

            factT.Open();

            VistaDBTable assertT = new VistaDBTable(Database, "Assertion");

            assertT.Open();

            factT.ClearFilter();

            assertT.ClearFilter();

            // Assertion_ID_IDX is made active so that the Find key "ID:" plus the number, such as
            // "ID:42", searches by assertion ID.
            assertT.ActiveIndex = "Assertion_ID_IDX";

            factT.First();

            while (!factT.EndOfSet())
            {
                int assertID = factT.GetInt32("PreferredAssertionID");

                // A fact whose preferred assertion is not found keeps the new column unset.
                if (assertT.Find("ID:" + assertID))
                {
                    factT.PutInt32("SourceLinkedCounts", assertT.GetInt32("LinkedCounts"));

                    factT.Post();
                }
                factT.Next();
            }

            // Maps each assertion ID to its fact ID, with the capacity taken from the row count;
            // the map must be filled before the Assertion rows are deleted below, and Add throws
            // if an ID appears twice.
            Dictionary<int, int> linkAssertId = new Dictionary<int, int>((int)assertT.RowCount());
            
            assertT.ClearFilter();

            assertT.First();

            while (!assertT.EndOfSet())
            {
                int assertId = assertT.GetInt32("ID");

                int factID = assertT.GetInt32("FactID");

                linkAssertId.Add(assertId, factID);

                assertT.Next();
            }

            // All assertions are deleted; the next loop moves their links onto facts.
            assertT.DeleteAllRows(false, false);

            VistaDBTable linkT = new VistaDBTable(Database, "SourceLink");

            linkT.Open();

            linkT.ClearFilter();

            linkT.First();

            while (!linkT.EndOfSet())
            {
                // Links with LinkTableID 0 point at assertions; they are retargeted to the owning
                // fact and marked with LinkTableID 2.
                if (linkT.GetInt32("LinkTableID") == 0)
                {
                    int assertId = linkT.GetInt32("LinkID");

                    int factId = assertId;

                    // When the assertion ID is in the map, the link gets its fact ID; otherwise
                    // LinkID keeps the assertion ID, but the table marker still changes. Example:
                    // a link to assertion 15 of fact 7 ends with LinkID 7 and LinkTableID 2.
                    if (linkAssertId.TryGetValue(assertId, out factId))
                    {
                        linkT.PutInt32("LinkID", factId);
                    }
                    
                    linkT.PutInt32("LinkTableID", 2);

                    linkT.Post();
                }
                linkT.Next();
            }

        }

    }

    public class FileConverter20090211To20090330 : DdaFileConverter
    {
        public override FileDescriptor Source { get { return new FileDescriptor(20090211, 0); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20090330, 0); } }

        public override string ConverterPassword { get { return Password1; } }

        internal void Convert(VistaDBDatabase database)
        {
            Database = database;

            this.InnerConvert();
        }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            InnerConvert();

            Database.UpdateFileVersion(20090330);

            Database.UpdateFileRevision(0);

            Close();
        }

        private void InnerConvert()
        {
            VistaDBTable placeT = new VistaDBTable(Database, "Place");

            // Place gains a DisplayName text column of length 512.
            placeT.AppendColumns(new VistaDBNewColumn("DisplayName", VistaDBType.NChar, 512, 0, false, false, false, false, false, false));

            // Any existing HistoryList is dropped and recreated, so its rows do not survive this
            // step.
            if (Database.IsTableExist("HistoryList"))
                Database.DropTableInstantly("HistoryList");

            // Same HistoryList layout as in the 20100406 upgrade, which builds the table only when
            // it is missing.
            VistaDBTable table = new VistaDBTable(Database, "HistoryList");

            table.CreateNew();

            table.CreateColumn("ID", VistaDBType.Int, 0, 0, true, false, false, false, false, false);
            table.CreateColumn("ObjectID", VistaDBType.Int, 0, 0, false, false, false, false, false, false);
            table.CreateColumn("ActionDescription", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false);
            table.CreateColumn("HistoryDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false);
            table.CreateColumn("ObjectType", VistaDBType.Int, 0, 0, false, false, false, false, false, false);

            table.CreateFinalize();
        }
    }

    public class FileConverter20090330To20070723_1 : DdaFileConverter
    {
        public override FileDescriptor Source { get { return new FileDescriptor(20090330, 0); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20070723, 1); } }

        public override string ConverterPassword { get { return Password1; } }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            // HistoryList and Place.DisplayName, added by the 20090211 to 20090330 step, are
            // removed first.
            Database.DropTableInstantly("HistoryList");

            VistaDBTable placeT = new VistaDBTable(Database, "Place");

            placeT.AlterTable();
            
            placeT.DropColumn("DisplayName");

            placeT.AlterTableFinalize(true);

            VistaDBTable factT = new VistaDBTable(Database, "Fact");

            factT.Open();

            VistaDBTable assertT = new VistaDBTable(Database, "Assertion");

            assertT.Open();

            // Assertion is emptied and rebuilt with exactly one assertion per fact.
            assertT.DeleteAllRows(false, false);

            factT.ClearFilter();

            // Facts are walked in the order of Fact_ID_IDX.
            factT.ActiveIndex = "Fact_ID_IDX";

            factT.First();

            while (!factT.EndOfSet())
            {
                int factId = factT.GetInt32("ID");

                assertT.Insert();

                // The new assertion reuses the fact's ID as both its own ID and its FactID, so
                // fact 7 gets assertion 7.
                assertT.PutInt32("ID", factId);

                assertT.PutInt32("FactID", factId);

                assertT.PutInt32("Date1", factT.GetInt32("AssertionDate1"));

                assertT.PutInt32("Date2", factT.GetInt32("AssertionDate2"));

                assertT.PutInt32("PlaceID", factT.GetInt32("AssertionPlaceID"));

                assertT.PutString("AssertionText", factT.GetString("AssertionText"));

                assertT.PutInt32("AssertionOrder", 1);

                // The counts the upgrade stored in SourceLinkedCounts go back into the assertion's
                // LinkedCounts.
                assertT.PutInt32("LinkedCounts", factT.GetInt32("SourceLinkedCounts"));

                assertT.Post();

                // The fact's preferred assertion now points at the assertion just created, which
                // has the same ID.
                factT.PutInt32("PreferredAssertionID", factId);

                factT.Post();

                factT.Next();
            }
            // Fact is closed before its column is dropped through AlterTable.
            factT.Close();

            factT.AlterTable();

            factT.DropColumn("SourceLinkedCounts");

            factT.AlterTableFinalize(true);

            
            VistaDBTable linkT = new VistaDBTable(Database, "SourceLink");

            linkT.Open();

            linkT.ClearFilter();

            linkT.First();

            while (!linkT.EndOfSet())
            {
                // Links marked 2 go back to 0; their LinkID already holds a fact ID, which now
                // equals the matching assertion ID because each new assertion took its fact's ID.
                if (linkT.GetInt32("LinkTableID") == 2)
                {
                    linkT.PutInt32("LinkTableID", 0);

                    linkT.Post();
                }
                linkT.Next();
            }

            VistaDBTable pubT = new VistaDBTable(Database, "Publication");

            pubT.Open();

            pubT.ClearFilter();

            pubT.First();

            // Publication rows are deleted, but the table itself stays.
            pubT.DeleteAllRows(false, false);

            // add columns on table Place
            placeT.AppendColumns(new VistaDBNewColumn("Geo1", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Geo2", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Geo3", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Geo4", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Country", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Code", VistaDBType.Int, 0, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Latitude", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false),
                new VistaDBNewColumn("Longitude", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false));

            // The location columns re-added above hold no data, since the upgrade dropped their
            // values; the file is then stamped as version 20070723, revision 1.
            Database.UpdateFileVersion(20070723);

            Database.UpdateFileRevision(1);

            Close();
        }
    }

    //
    // 20090330 100406
    //

    public class FileConverter20090330To20100406 : DdaFileConverter
    {
        public override FileDescriptor Source { get { return new FileDescriptor(20090330, 0); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20100406, 0); } }

        public override string ConverterPassword { get { return Password1; } }

        /// <summary>
        /// Runs the upgrade on a database the caller has already opened, without stamping a version
        /// or closing it.
        /// </summary>
        internal void Convert(VistaDBDatabase database)
        {
            Database = database;

            this.InnerConvert();
        }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            InnerConvert();

            // Only the version is written; the revision is left as it was.
            Database.UpdateFileVersion(20100406);

            Close();
        }

        private void InnerConvert()
        {
            // Adds a FactType row with ID 88 and tag "_INIT", taking its name from the
            // application's resources; unlike the Category and HistoryList steps below, this
            // insert runs without first checking whether the row exists.
            VistaDBTable ftT = new VistaDBTable(Database, "FactType");

            ftT.Open();

            ftT.Insert();

            ftT.PutInt32("ID", 88);

            ftT.PutString("Name", Properties.Resources.FactLabel__INIT);

            ftT.PutInt32("FactCategory", 0);

            ftT.PutInt32("FactClass", 310);

            ftT.PutString("Tag", "_INIT");

            // Timestamp columns are filled only where the table has them, so the step works on
            // files with or without them.
            if (ftT.ColumnExists("CreateDate"))
                ftT.PutDateTime("CreateDate", DateTime.Now);

            if (ftT.ColumnExists("UpdateDate"))
                ftT.PutDateTime("UpdateDate", DateTime.Now);

            ftT.Post();

            ftT.Close();

            VistaDBTable catT = new VistaDBTable(Database, "Category");

            catT.Open();

            catT.ClearFilter();

            // The filter on ID 9 checks whether the category already exists; EndOfSet right after
            // First means there is no match, and only then is the category inserted.
            catT.SetFilter("ID=9");

            catT.First();

            if( catT.EndOfSet() )
            {
                catT.Insert();

                catT.PutInt32("ID", 9);

                catT.PutString("Name", Properties.Resources.CategoryName_Stories);

                if (catT.ColumnExists("CreateDate"))
                    catT.PutDateTime("CreateDate", DateTime.Now);

                if (catT.ColumnExists("UpdateDate"))
                    catT.PutDateTime("UpdateDate", DateTime.Now);

                catT.Post();
            }

            // HistoryList is created only when missing, with the same columns as in the 20090330
            // upgrade, so any existing history is kept.
            if (!Database.IsTableExist("HistoryList"))
            {
                VistaDBTable table = new VistaDBTable(Database, "HistoryList");

                table.CreateNew();

                table.CreateColumn("ID", VistaDBType.Int, 0, 0, true, false, false, false, false, false);
                table.CreateColumn("ObjectID", VistaDBType.Int, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("ActionDescription", VistaDBType.NChar, 1001, 0, false, false, false, false, false, false);
                table.CreateColumn("HistoryDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false);
                table.CreateColumn("ObjectType", VistaDBType.Int, 0, 0, false, false, false, false, false, false);

                table.CreateFinalize();
            }
        }
    }
}
