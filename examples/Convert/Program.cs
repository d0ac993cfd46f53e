/*
 * Command-line entry point that picks a FileConverter subclass by class name, creates it,
 * optionally gives it a sync file, converts the named file and prints the source and target
 * formats. It returns 2 on bad usage or an unknown converter and 0 otherwise.
 */
using System;
using VELBELIO.Data.NextDB.Converters;

namespace Convert
{
    /// <summary>
    /// Converts a file in place: Convert ConverterClassName file [syncfile]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Convert <ConverterClassName> <file> [syncfile]");
                return 2;
            }

            // Only the assembly defining FileConverter is searched, and the fixed namespace prefix
            // is added, so args[0] must be a bare class name.
            Type type = typeof(FileConverter).Assembly.GetType("VELBELIO.Data.DB.DDA." + args[0]);
            // Abstract types are rejected because Activator.CreateInstance cannot create them.
            if (type == null || !typeof(FileConverter).IsAssignableFrom(type) || type.IsAbstract)
            {
                Console.Error.WriteLine("no converter named " + args[0]);
                return 2;
            }

            FileConverter converter = (FileConverter)Activator.CreateInstance(type);
            if (args.Length > 2)
                converter.SyncFilename = args[2];

            converter.Convert(args[1]);

            Console.WriteLine("{0}: {1} rev {2} -> {3} rev {4}", args[1], converter.Source.FileVersion, converter.Source.FileRevision,
                converter.Target.FileVersion, converter.Target.FileRevision);
            return 0;
        }
    }
}
