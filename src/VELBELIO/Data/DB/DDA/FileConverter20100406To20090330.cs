/*
 * Converts a database file from format 20100406 to format 20090330 in place. It opens the file
 * with the converter password and finds the highest FactType ID of at least 1000. It gives fact
 * type 88 the next ID and the INIT labels, then repoints the facts that used type 88 to that ID.
 * Finally it stamps the target version and closes the file. The new ID must be computed before any
 * row is moved, so that it cannot clash with an existing custom type.
 */
using VistaDB;

namespace VELBELIO.Data.DB.DDA
{
    public class FileConverter20100406To20090330 : DdaFileConverter
    {

        #region DbFileConverter

        public override FileDescriptor Source { get { return new FileDescriptor(20100406, 0); } }

        public override FileDescriptor Target { get { return new FileDescriptor(20090330, 0); } }

        public override string ConverterPassword { get { return Password1; } }

        public override void Convert(string filename)
        {
            Open(filename, ConverterPassword);

            // Find the highest custom Fact Type ID
            VistaDBTable tFactType = new VistaDBTable(Database, "FactType");
            tFactType.Open();
            tFactType.ClearFilter();
            tFactType.SetFilter("ID >= 1000");
            tFactType.First();
            // Starting at 1000 means that when no custom types exist, the new ID is 1001; with IDs
            // 1000 and 1005 present, it becomes 1006.
            int MaxID = 1000;
            int IDThis = 0;
            while (!tFactType.EndOfSet())
            {
                IDThis = tFactType.GetInt32("ID");
                if (IDThis > MaxID)
                {
                    MaxID = IDThis;
                }

                tFactType.Next();
            }
            MaxID++; // minimum ID for new Fact Type entry for "INIT"

            // Move the Fact Type entry for Initialization Entity to the new ID
            tFactType.ClearFilter();
            tFactType.SetFilter("ID = 88");
            while (!tFactType.EndOfSet())
            {
                // Because of the break below, at most one row with ID 88 is rewritten here.
                tFactType.PutInt32("ID", MaxID);
                tFactType.PutString("Name", Properties.Resources.FactLabel__INIT);
                tFactType.PutString("ShortName", Properties.Resources.FactLabel__INIT_Short);
                tFactType.PutString("Abbreviation", Properties.Resources.FactLabel__INIT_Abbrev);
                tFactType.Post();
                break;
            }

            // Finished with Fact Type table
            tFactType.Close();

            // Change association of "INIT" Entity with specific Fact Type
            VistaDBTable tFacts = new VistaDBTable(Database, "Fact");
            tFacts.Open();
            tFacts.ClearFilter();
            tFacts.ActiveIndex = "Fact_ID_IDX";
            tFacts.SetFilter("FactTypeID = 88");
            tFacts.First();
            while (!tFacts.EndOfSet())
            {
                // Every fact that the filter matches on the old type 88 is pointed at MaxID, so
                // these facts follow the moved type.
                tFacts.PutInt32("FactTypeID", MaxID);
                tFacts.Post();
                tFacts.Next();
            }
            tFacts.Close();

            // Update version number
            Database.UpdateFileVersion(20090330);

            Close();
        }
        #endregion

    }
}
