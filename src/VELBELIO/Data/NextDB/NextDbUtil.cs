using System.IO;

namespace VELBELIO.Data.NextDB
{
    public static class NextDbUtil
    {
        /// <summary>
        /// Gives the file's full path as the Data Source of a SQLite connection string wants it: a UNC path keeps its leading backslashes doubled.
        /// </summary>
        public static string PrepareDataSourceFilePath(string filename)
        {
            string path = Path.GetFullPath(filename);

            return path.StartsWith(@"\\") ? @"\\" + path : path;
        }
    }
}
