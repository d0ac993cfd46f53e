/*
 * Upgrades a 20110721 revision 0 file to revision 1, opening it with Password2. It appends an
 * Int32 IsPrivate column to MediaFile and a 255-character Status column to Fact, and recreates an
 * empty WebLink table. It then calls FileConverter20100406To20110721.FixPublicationInDatabase on
 * the open database and sets the revision to 1 before closing. FileConverter20110721_1To20110721
 * removes the same column and table additions.
 */
using VistaDB;

namespace VELBELIO.Data.DB.DDA
{
    public class FileConverter20110721To20110721_1 : DdaFileConverter
    {
        public override FileDescriptor Source
        {
            get { return new FileDescriptor(20110721, 0); }
        }

        public override FileDescriptor Target
        {
            get { return new FileDescriptor(20110721, 1); }
        }

        public override string ConverterPassword
        {
            get { return Password2; }
        }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            // Update MediaFile with new columns...
            VistaDBTable mediaFileTable = new VistaDBTable(Database, "MediaFile");
            mediaFileTable.AppendColumns(new[] { new VistaDBNewColumn("IsPrivate", VistaDBType.Int32, 0, 0, false, false, false, false, false, false) });

            // Update Fact with new columns...
            VistaDBTable factTable = new VistaDBTable(Database, "Fact");
            factTable.AppendColumns(new[] { new VistaDBNewColumn("Status", VistaDBType.Varchar, 255, 0, false, false, false, false, false, false) });

            // Create the new WebLink table...
            if (Database.IsTableExist("WebLink"))
                Database.DropTableInstantly("WebLink");
            // Any existing WebLink table is dropped just before this, so running the conversion
            // again leaves one empty WebLink table instead of a name clash.
            VistaDBTable webLinkTable = new VistaDBTable(Database, "WebLink");
            webLinkTable.CreateNew();
            webLinkTable.CreateColumn("ID", VistaDBType.Int32, 0, 0, true, false, false, false, false, false);
            webLinkTable.CreateColumn("LinkID", VistaDBType.Int32, 0, 0, false, false, false, false, false, false);
            webLinkTable.CreateColumn("LinkTableID", VistaDBType.Int32, 0, 0, false, false, false, false, false, false);
            webLinkTable.CreateColumn("Title", VistaDBType.Varchar, 255, 0, false, false, false, false, false, false);
            webLinkTable.CreateColumn("Url", VistaDBType.Varchar, 1001, 0, false, false, false, false, false, false);
            webLinkTable.CreateColumn("CreateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false);
            webLinkTable.CreateColumn("UpdateDate", VistaDBType.DateTime, 0, 0, false, false, false, false, false, false);
            webLinkTable.CreateFinalize();

            // Update version of the database...
            FileConverter20100406To20110721.FixPublicationInDatabase(Database);
            // Only the revision changes here; the version stays 20110721, matching Target.
            Database.UpdateFileRevision(1);
            Close();
        }
    }
}
