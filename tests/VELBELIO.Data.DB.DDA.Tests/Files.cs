/*
 * Builds temporary database files of given versions for the tests and reads their contents back. A
 * file starts as an embedded template written to a fresh temp path and packed under the wanted
 * password, and older versions are made by running downgrade converters in place on that same
 * path. Every helper opens its own connection and closes it before returning, so helpers and
 * converters can be called one after another on a path in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELBELIO.Data.DB.DDA;
using VELBELIO.Data.NextDB.Converters;
using VistaDB;

namespace VELBELIO.Data.DB.DDA.Tests
{
    /// <summary>
    /// Makes database files of each version for the tests and reads them back.
    /// </summary>
    internal static class Files
    {
        public static string NewPath()
        {
            // The GUID in "N" format (32 hex digits, no hyphens) keeps each test on its own file,
            // so tests cannot share or clash on a path.
            return Path.Combine(Path.GetTempPath(), "velbelio-" + Guid.NewGuid().ToString("N") + ".dda");
        }

        /// <summary>An empty 20100406 file under Password1.</summary>
        public static string Win2010()
        {
            // Win2010 and Win2012 each start from a template; Win2009 and Win2007_1 come from
            // running converters on a Win2010 file.
            return FromTemplate(Properties.Resources.Win2010, FileConverter.Password1);
        }

        /// <summary>An empty 20110721 file under Password2.</summary>
        public static string Win2012()
        {
            return FromTemplate(Properties.Resources.Win2012, FileConverter.Password2);
        }

        /// <summary>An empty 20090330 file under Password1.</summary>
        public static string Win2009()
        {
            // The chain runs in place on one path: 20100406, then 20090330, and Win2007_1 carries
            // on to 20070723 revision 1.
            string path = Win2010();
            new FileConverter20100406To20090330().Convert(path);
            return path;
        }

        /// <summary>An empty 20070723 revision 1 file under Password1.</summary>
        public static string Win2007_1()
        {
            string path = Win2009();
            new FileConverter20090330To20070723_1().Convert(path);
            return path;
        }

        private static string FromTemplate(byte[] template, string password)
        {
            string path = NewPath();
            File.WriteAllBytes(path, template);
            // The template is opened with a null password, and the pack call is given the target
            // password with no cipher type. The file is closed before the path is returned, so
            // later helpers open it on their own.
            VistaDBDatabase db = Open(path, null);
            db.PackDatabase(null, CypherType.None, password, CypherType.None, false, 0, false);
            db.Close();
            return path;
        }

        public static VistaDBDatabase Open(string path, string password)
        {
            // The password is set before Connect, which opens the file.
            var db = new VistaDBDatabase(path) { Password = password };
            db.Connect();
            return db;
        }

        /// <summary>Inserts rows, given as name/value pairs.</summary>
        public static void Insert(string path, string password, string table, params object[][] rows)
        {
            VistaDBDatabase db = Open(path, password);
            var t = new VistaDBTable(db, table);
            t.Open();
            foreach (object[] row in rows)
            {
                t.Insert();
                // Each row alternates column names and values: { "ID", 1, "Name", "Ann" } puts ID
                // = 1, then Name = "Ann". A row of odd length reaches past its end at row[i + 1]
                // and throws.
                for (int i = 0; i < row.Length; i += 2)
                    t.PutObject((string)row[i], row[i + 1]);
                // Each Insert/Post pair writes exactly one row.
                t.Post();
            }
            db.Close();
        }

        /// <summary>All rows of a table, each a column name to value map.</summary>
        public static List<Dictionary<string, object>> Rows(string path, string password, string table)
        {
            VistaDBDatabase db = Open(path, password);
            var t = new VistaDBTable(db, table);
            t.Open();
            var rows = new List<Dictionary<string, object>>();
            for (t.First(); !t.EndOfSet(); t.Next())
                rows.Add(t.Columns.ToDictionary(c => c.Name, c => t.GetObject(c.Name)));
            db.Close();
            return rows;
        }

        public static Dictionary<string, object> Row(string path, string password, string table, int id)
        {
            // Single throws unless exactly one row has that ID, and the cast needs the ID column
            // to hold an int.
            return Rows(path, password, table).Single(r => (int)r["ID"] == id);
        }

        public static string[] Columns(string path, string password, string table)
        {
            VistaDBDatabase db = Open(path, password);
            var t = new VistaDBTable(db, table);
            // Only the schema is read here, so the table is not opened.
            string[] names = t.Columns.Select(c => c.Name).ToArray();
            db.Close();
            return names;
        }

        public static string[] Tables(string path, string password)
        {
            VistaDBDatabase db = Open(path, password);
            string[] names = db.EnumTables();
            db.Close();
            return names;
        }

        /// <summary>The values of the settings of that name.</summary>
        public static string[] Setting(string path, string password, string name)
        {
            // A setting name may match zero or several rows, so an array comes back; the tests
            // expect exactly one value where a setting should exist.
            return Rows(path, password, "Setting").Where(r => (string)r["Name"] == name).Select(r => (string)r["StringValue"]).ToArray();
        }
    }
}
