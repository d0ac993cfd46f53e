/*
 * Both classes convert a database file in place, and each Convert call runs the same steps. A
 * bundled template is written to a temp file, and the source is opened with the converter's
 * password. Its structure is loaded, and ConvertToWin fills the temp file using Target. The source
 * is then closed, and the temp file is copied over the original. The original is overwritten only
 * after conversion and close succeed, and the temp file is deleted on every path.
 */
namespace VELBELIO.Data.DB.DDA
{
    using System;
    using System.IO;
    using VistaDB;
    using System.Diagnostics;
    using VELBELIO.Data.NextDB;
    /// <summary>
    /// Mac1 to Windows database converter
    /// </summary>
    public class FileConverterMac1Win : Dda3FileConverter
    {
        public override string ConverterPassword
        {
            get { return Password1; }
        }

        public override FileDescriptor Source
        {
            get { return new FileDescriptor(20090330, 0, 1); }
        }

        public override FileDescriptor Target
        {
            get { return new FileDescriptor(20100406, 0, 0); }
        }

        public override void Convert(string filename)
        {
            // The temp file is created outside the try block so the finally block can always
            // delete it.
            string tempFile = Path.GetTempFileName();

            try
            {
                File.WriteAllBytes(tempFile, Properties.Resources.Win2010);

                OpenDatabase(filename, ConverterPassword);

                LoadDatabaseStructure();

                ConvertToWin(Target, tempFile, ConverterPassword);

                // The source is closed before the copy so the file being overwritten is no longer
                // held open by this converter.
                CloseDatabase();

                File.Copy(tempFile, filename, true);
            }
            catch (Exception)
            {
                // The source is closed on failure too, and the bare throw rethrows with the
                // original stack trace.
                CloseDatabase();
                throw;
            }
            finally
            {
                Trace.TraceInformation("Deleting temp file '{0}'", tempFile);
                File.Delete(tempFile);
            }
        }
    }

    /// <summary>
    /// Mac2 to Windows database converter
    /// </summary>
    public class FileConverterMac2Win : Dda3FileConverter
    {
        public override string ConverterPassword
        {
            get { return Password2; }
        }

        public override FileDescriptor Source
        {
            get { return new FileDescriptor(20110721, 1, 1); }
        }

        public override FileDescriptor Target
        {
            get { return new FileDescriptor(20110721, 0); }
        }

        /// <summary>
        /// Follows the same flow as the Mac1 converter, but with Password2, the Win2012 template
        /// and its own descriptors.
        /// </summary>
        public override void Convert(string filename)
        {
            string tempFile = Path.GetTempFileName();

            try
            {
                File.WriteAllBytes(tempFile, Properties.Resources.Win2012);

                OpenDatabase(filename, ConverterPassword);

                LoadDatabaseStructure();

                ConvertToWin(Target, tempFile, ConverterPassword);

                CloseDatabase();

                File.Copy(tempFile, filename, true);
            }
            catch (Exception)
            {
                CloseDatabase();
                throw;
            }
            finally
            {
                Trace.TraceInformation("Deleting temp file '{0}'", tempFile);
                File.Delete(tempFile);
            }
        }
    }
}
