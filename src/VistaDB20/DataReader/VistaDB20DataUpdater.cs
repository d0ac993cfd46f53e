namespace VistaDB20.DataReader
{
    using VistaDB;
    using VELBELIO.Data.DB.DDA;

    /// <summary>
    /// Finishes a Mac to Windows conversion on the Windows file that the reader has open.
    /// </summary>
    public class VistaDB20DataUpdater
    {
        private readonly VistaDB20Reader _reader;

        public VistaDB20DataUpdater(VistaDB20Reader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Makes the data changes of 20090330 to 20100406 and stamps the file 20100406, revision 0.
        /// </summary>
        public void Mac1ToWin2011()
        {
            // The data changes run before the stamp. If they throw, the file keeps its old
            // version.
            new FileConverter20090330To20100406().Convert(_reader.Database);

            _reader.Database.UpdateFileVersion(20100406);

            _reader.Database.UpdateFileRevision(0);
        }

        /// <summary>
        /// Stamps the file 20110721, revision 0.
        /// </summary>
        public void Mac2ToWin2012()
        {
            _reader.Database.UpdateFileVersion(20110721);

            _reader.Database.UpdateFileRevision(0);
        }

        /// <summary>
        /// Gives each table with an ID column its ID index where it is missing.
        /// </summary>
        public void UpdateIndexes()
        {
            foreach (string tableName in _reader.Database.EnumTables())
            {
                VistaDBTable table = new VistaDBTable(_reader.Database, tableName);

                // For a table "Orders", the index is "Orders_ID_IDX".
                string indexName = tableName + "_ID_IDX";

                // An index of that name is skipped, so running this again creates no duplicate.
                if (table.ColumnExists("ID") && !table.IsIndexExists(indexName))
                {
                    table.CreateIndex(indexName, "ID", VDBIndexOption.Primary | VDBIndexOption.Unique, false, 0);
                }
            }
        }

        /// <summary>
        /// Repacks the closed file under the new password.
        /// </summary>
        public void PackDatabase(string filename, string password, string oldPassword)
        {
            // Opened exclusively so that no other connection holds the file while it is repacked.
            VistaDBDatabase database = new VistaDBDatabase(filename)
            {
                Password = oldPassword,

                Cypher = CypherType.None,

                Exclusive = true
            };

            database.Connect();

            try
            {
                // Both sides use no cipher, so only the password changes. Case sensitivity and
                // locale are kept from the file.
                database.PackDatabase(oldPassword, CypherType.None, password, CypherType.None, database.CaseSensitive, database.Locale, false);
            }
            finally
            {
                // Closed even if the pack throws.
                database.Close();
            }
        }
    }
}
