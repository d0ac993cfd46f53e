namespace VELBELIO.Data.NextDB.Converters
{
    /// <summary>
    /// Rewrites a database file, in place, from the Source format to the Target format.
    /// </summary>
    public abstract class FileConverter
    {
        /// <summary>
        /// Password of the files up to the 20100406 format.
        /// </summary>
        public static string Password1 { get { return "VELBELIO-2007"; } }

        /// <summary>
        /// Password of the 20110721 files.
        /// </summary>
        public static string Password2 { get { return "VELBELIO-2011"; } }

        /// <summary>
        /// Password of the 20130101 SQLite files: none, they are plain SQLite.
        /// </summary>
        public static string Password3 { get { return null; } }

        public abstract FileDescriptor Source { get; }

        public abstract FileDescriptor Target { get; }

        public abstract string ConverterPassword { get; }

        /// <summary>
        /// The sync base that goes with the file, set by the caller.
        /// </summary>
        public string SyncFilename { get; set; }

        public abstract void Convert(string filename);

        protected virtual bool FixFile(string filename)
        {
            return false;
        }
    }
}
