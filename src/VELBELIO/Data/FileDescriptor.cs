namespace VELBELIO.Data
{
    /// <summary>
    /// Describes a database file format: its version, its revision and the platform that wrote it (0 Windows, 1 Mac).
    /// </summary>
    public class FileDescriptor
    {
        public FileDescriptor(int fileVersion, int fileRevision)
            : this(fileVersion, fileRevision, 0)
        {
        }

        public FileDescriptor(int fileVersion, int fileRevision, int platform)
        {
            FileVersion = fileVersion;
            FileRevision = fileRevision;
            Platform = platform;
        }

        public int FileVersion { get; private set; }

        public int FileRevision { get; private set; }

        public int Platform { get; private set; }
    }
}
