/*
 * Takes a 20110721 revision 1 file back to revision 0, opening it with Password2. It drops the
 * WebLink table, removes Fact.Status and MediaFile.IsPrivate, and sets the revision to 0. It does
 * not call FixPublicationInDatabase, which the upgrade converter does call.
 */
using VistaDB;

namespace VELBELIO.Data.DB.DDA
{
    public class FileConverter20110721_1To20110721 : DdaFileConverter
    {
        public override FileDescriptor Source
        {
            get { return new FileDescriptor(20110721, 1); }
        }

        public override FileDescriptor Target
        {
            get { return new FileDescriptor(20110721, 0); }
        }

        public override string ConverterPassword
        {
            get { return Password2; }
        }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            // revert the WebLink table
            Database.DropTable("WebLink");

            // Update Fact columns back to original format...
            VistaDBTable factTable = new VistaDBTable(Database, "Fact");
            // Dropping Status discards its values, so running the upgrade again brings back the
            // column but not the data.
            factTable.AlterTable();
            factTable.DropColumn("Status");
            factTable.AlterTableFinalize(true);

            // Update MediaFile columns back to original format...
            VistaDBTable mediaFileTable = new VistaDBTable(Database, "MediaFile");
            mediaFileTable.AlterTable();
            mediaFileTable.DropColumn("IsPrivate");
            mediaFileTable.AlterTableFinalize(true);

            // Update version of the database...
            Database.UpdateFileRevision(0);
            Close();
        }
    }
}
