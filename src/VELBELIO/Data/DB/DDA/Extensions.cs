namespace VELBELIO.Data.DB.DDA
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Data;
    using VistaDB;
    using System.Drawing;
    using System.Text;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using VELBELIO.Data.NextDB;

    /// <summary>
    /// Extensions utility.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Matches text starting with "{\rtf" and a digit, in any case. For example, "{\RTF1\ansi"
        /// matches.
        /// </summary>
        private static Regex s_rtfRegex = new Regex(@"^{\\rtf[0-9]", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// Escapes the string.
        /// </summary>
        /// <param name="s">The string</param>
        /// <returns>String</returns>
        public static string Escape(this string s)
        {
            // A string with no character above 255 is returned unchanged. A null string throws in
            // NeedsEscape.
            if (!NeedsEscape(s))
            {
                return s;
            }

            StringBuilder sb = new StringBuilder(s.Length);

            for (int i = 0; i < s.Length; i++)
            {
                int c = Convert.ToInt32(s[i]);
                if (c > 255)
                {
                    sb.Append("\\u");

                    string reps = c.ToString("x0000");
                    // Left-pads to four characters, the width the Unescape pattern requires.
                    while (reps.Length < 4)
                    {
                        reps = "0" + reps;
                    }

                    sb.Append(reps);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the unescaped version of supplied string.
        /// </summary>
        /// <param name="s">The string to Unescape.</param>
        /// <returns>String</returns>
        public static string Unescape(this string s)
        {
            if (!string.IsNullOrEmpty(s) && s.IndexOf(@"\u") != -1)
            {
                return System.Text.RegularExpressions.Regex.Replace(
                    s,
                    @"\\u([0-9a-fA-F]{4})",
                    new System.Text.RegularExpressions.MatchEvaluator(UnicodeRestore));
            }

            return s;
        }

        /// <summary>
        /// Check of string needs escaping.
        /// </summary>
        /// <param name="str">The string needs escaped.</param>
        /// <returns>Boolean Result.</returns>
        private static bool NeedsEscape(string str)
        {
            // The same 255 limit that Escape uses.
            char maxValue = Convert.ToChar(255);

            foreach (char checkingChar in str)
            {
                if (checkingChar > maxValue)
                {
                    // value need to be escaped.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unicode restore method for Regex.Replace()
        /// </summary>
        /// <param name="m">match</param>
        private static string UnicodeRestore(System.Text.RegularExpressions.Match m)
        {
            try
            {
                // ConvertFromUtf32 throws for surrogate values D800–DFFF. In that case the matched
                // text is kept unchanged. Four hex digits cannot exceed FFFF.
                return char.ConvertFromUtf32(int.Parse(
                    m.Groups[1].Value,
                    System.Globalization.NumberStyles.HexNumber));
            }
            catch
            {
                return m.Value;
            }
        }

        /// <summary>
        /// Returns TRUE if the string starts with RTF sign {\rtf
        /// </summary>
        /// <param name="s">The string to check.</param>
        /// <returns>Boolean result</returns>
        public static bool IsRtf(this string s)
        {
            // Null is not RTF.
            if (s == null)
            {
                return false;
            }

            bool rtfformat = false;
            if (s_rtfRegex.IsMatch(s))
            {
                rtfformat = true;
            }

            return rtfformat;
        }
    }

    /// <summary>
    /// VistaDB database extensions.
    /// </summary>
    public static class VistaDBDatabaseExtensions
    {
        /// <summary>
        /// Assigns FileVersion.
        /// </summary>
        /// <param name="database">The VistaDB database.</param>
        /// <param name="newVersion">The FileVersion.</param>
        public static void UpdateFileVersion(this VistaDBDatabase database, int newVersion)
        {
            // FileVersion always lives in the row with ID 1. If the first row in ID order is not
            // ID 1, a new row with ID 1 is inserted. Otherwise that row is updated in place.
            VistaDBTable settings = new VistaDBTable(database, "Setting");
            settings.Open();
            settings.ActiveIndex = "Setting_ID_IDX";

            settings.First();

            if (settings.EndOfSet() || settings.GetInt32(0) != 1)
            {
                // new record
                settings.Insert();
                settings.PutInt32("ID", 1);
                settings.PutString("Name", "FileVersion");
                if (settings.ColumnExists("CreateDate"))
                {
                    settings.PutDateTime("CreateDate", DateTime.Now);
                }
            }

            // Stored as decimal text, for example 20090330 becomes "20090330".
            settings.PutString("StringValue", newVersion.ToString());

            if (settings.ColumnExists("UpdateDate"))
            {
                settings.PutDateTime("UpdateDate", DateTime.Now);
            }

            settings.Post();
            settings.Close();
        }

        /// <summary>
        /// Assigns FileRevision.
        /// </summary>
        /// <param name="database">The VistaDB database.</param>
        /// <param name="newRevision">The FileRevision.</param>
        public static void UpdateFileRevision(this VistaDBDatabase database, int newRevision)
        {
            VistaDBTable settings = new VistaDBTable(database, "Setting");
            settings.Open();
            // The revision row is found by Name, not by ID. If it is missing, the new row takes
            // the largest ID plus one. For example, a maximum ID of 7 gives 8, and an empty table
            // gives 1.
            settings.SetFilter("Name = 'FileRevision'");

            if (settings.EndOfSet())
            {
                // GetMaxId clears the filter and moves the cursor, so it is called only on the
                // insert path.
                int nextId = settings.GetMaxId();
                settings.Insert();
                settings.PutInt32("ID", ++nextId);
                settings.PutString("Name", "FileRevision");
                if (settings.ColumnExists("CreateDate"))
                {
                    settings.PutDateTime("CreateDate", DateTime.Now);
                }
            }

            settings.PutString("StringValue", Convert.ToString(newRevision));

            if (settings.ColumnExists("UpdateDate"))
            {
                settings.PutDateTime("UpdateDate", DateTime.Now);
            }

            settings.Post();
            settings.ClearFilter();
            settings.Close();
        }
    }

    /// <summary>
    /// VistaDB table extensions.
    /// </summary>
    public static class VistaDBTableExtensions
    {
        /// <summary>
        /// Modifies the table - rewrites the existing columns, adds the specified columns that are missing.
        /// </summary>
        /// <param name="tbl">The VistaDB table to alter.</param>
        /// <param name="columns">List of columns to add.</param>
        public static void AppendColumns(this VistaDBTable tbl, params VistaDBNewColumn[] columns)
        {
            // With null or no missing columns, the schema is left untouched. On the early exits
            // the table is left closed.
            if (columns == null)
            {
                return;
            }

            tbl.Open();

            // Names match exactly and case-sensitively.
            List<VistaDBNewColumn> missedColumns = columns.Where(col => !tbl.ColumnExists(col.Name)).ToList();
            if (missedColumns.Count == 0)
            {
                tbl.Close();
                return;
            }

            // Get all existing columns and rewrite them with same column definition to add new columns  
            Dictionary<string, VistaDBColumn> existingColumns = new Dictionary<string, VistaDBColumn>((int)tbl.ColumnCount());
            foreach (VistaDBColumn column in tbl.Columns)
            {
                existingColumns.Add(column.Name, column);
            }

            tbl.Close();
            tbl.AlterTable();

            // Rewrite existing columns
            foreach (string columnName in existingColumns.Keys)
            {
                VistaDBColumn column = existingColumns[columnName];
                // Existing columns are re-declared with their current type, width, decimals,
                // Unicode flag and required state (the inverse of AllowNull).
                tbl.AlterColumn(column.Name, column.Name, column.VistaDBType, column.ColumnWidth, (short)column.ColumnDecimals, !column.AllowNull, false, false, false, false, column.Unicode);
            }

            // Add new columns.
            foreach (VistaDBNewColumn column in missedColumns)
            {
                tbl.CreateColumn(column);
            }

            tbl.AlterTableFinalize(true);
        }

        /// <summary>
        /// Checks if specified column exists.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnName">Column name.</param>
        /// <returns>Boolean result</returns>
        public static bool ColumnExists(this VistaDBTable tbl, string columnName)
        {
            // An ordinal, case-sensitive comparison, so "id" does not match "ID".
            return tbl.Columns.Cast<VistaDBColumn>().Any(col => col.Name == columnName);
        }

        /// <summary>
        /// Creates a new column in the table using name, type and size
        /// </summary>
        /// <param name="tbl">The VistaDB table</param>
        /// <param name="name">Name of the new column</param>
        /// <param name="type">Column type</param>
        /// <param name="size">Column size</param>
        /// <param name="required">Specifies whether the column is required</param>
        public static void CreateColumn(this VistaDBTable tbl, string name, VistaDBType type, int size = 0, bool required = false)
        {
            // All remaining column flags are passed as false.
            tbl.CreateColumn(name, type, size, 0, required, false, false, false, false, false);
        }

        /// <summary>
        /// Gets a Binary value at the specified index and place it into Binary value.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>A binary</returns>
        public static Binary GetBlobBinary(this VistaDBTable tbl, int columnIndex)
        {
            byte[] imageData;

            tbl.GetBlob(columnIndex, out imageData);

            return new Binary(imageData);
        }

        /// <summary>
        /// Gets a Binary value at the specified index and place it into a bitmap.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>A bitmap.</returns>
        public static Bitmap GetBlobBitmap(this VistaDBTable tbl, int columnIndex)
        {
            byte[] imageData;

            tbl.GetBlob(columnIndex, out imageData);
            // An empty blob gives null rather than an image.
            if (imageData.Length == 0)
            {
                return null;
            }

            return new Bitmap(new MemoryStream(imageData));
        }

        /// <summary>
        /// Gets a string value at the specified index and place it into a blob object.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>A blob.</returns>
        public static string GetBlobString(this VistaDBTable tbl, int columnIndex)
        {
            // Decoded as UTF-16 little-endian using the byte count returned, so 6 bytes give 3
            // characters. Any failure returns an empty string.
            try
            {
                byte[] rtfdata;
                UnicodeEncoding unicode = new UnicodeEncoding();

                long size = tbl.GetBlob(columnIndex, out rtfdata);
                return unicode.GetString(rtfdata, 0, (int)size);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a boolean value at the specified index.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">Ordinal position of the column.</param>
        /// <returns>Boolean Value.</returns>
        public static bool GetBooleanEx(this VistaDBTable tbl, int columnIndex)
        {
            // Any non-zero value counts as true.
            if (tbl.GetInt32(columnIndex) != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets datetime.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>DateTime Value.</returns>
        public static DateTime GetDateTimeEx(this VistaDBTable tbl, int columnIndex)
        {
            // Null or unreadable values give DateTime.MinValue.
            if (!tbl.GetNull(columnIndex))
            {
                try
                {
                    return tbl.GetDateTime(columnIndex);
                }
                catch
                {
                    // pass
                }
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Gets guid value at the specified index.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>Guid Value.</returns>
        public static Guid GetGuidEx(this VistaDBTable tbl, int columnIndex)
        {
            // Throws when the text is not a GUID.
            return new Guid(tbl.GetString(columnIndex));
        }

        /// <summary>
        /// Gets int value at the specified index.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>Integer Value.</returns>
        public static int GetInteger(this VistaDBTable tbl, int columnIndex)
        {
            return tbl.GetInt32(columnIndex);
        }

        /// <summary>
        /// Gets max int value in the ID column of the current index IDX
        /// </summary>
        /// <param name="table">VistaDB table.</param>
        /// <returns>Integer Value.</returns>
        public static int GetMaxId(this VistaDBTable table)
        {
            // Returns the largest absolute value in column 0. Returns 0 for an empty table or on
            // any error. For example, IDs -12, 3 and 5 give 12. Leaves the filter cleared and,
            // when the index exists, the active index changed.
            int maxId = 0;

            try
            {
                // The index name is built from the table name, for example "Setting_ID_IDX".
                // Without that index, every row is scanned.
                string idxName = table.TableName + "_ID_IDX";

                if (table.IsIndexExists(idxName))
                {
                    table.ActiveIndex = idxName;
                    table.ClearFilter();

                    // Special processing when index 0 is the first ID stored in the SE. 0 conflict with last ID search.
                    table.First();
                    if (!table.EndOfSet())
                    {
                        maxId = Math.Abs(table.GetInt32(0));
                    }

                    // processing last ID
                    table.Last();
                    if (!table.EndOfSet())
                    {
                        maxId = Math.Max(maxId, Math.Abs(table.GetInt32(0)));
                    }
                }
                else
                {
                    table.ClearFilter();
                    table.First();

                    while (!table.EndOfSet())
                    {
                        maxId = Math.Max(maxId, Math.Abs(table.GetInt32(0)));
                        table.Next();
                    }
                }
            }
            catch
            {
                // pass
            }

            return maxId;
        }

        /// <summary>
        /// Gets a value from the column at the specified index and place it into a generic object.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnType">Type of the column: string, boolean, datetime, guid, integer, rtf string data, binary data, or image to bitmap.</param>
        /// <param name="columnIndex">Ordinal position of the column.</param>
        /// <returns>An object.</returns>
        public static object GetObject(this VistaDBTable tbl, ColumnType columnType, int columnIndex)
        {
            switch (columnType)
            {
                case ColumnType.ctBlob: return tbl.GetBlobString(columnIndex);
                case ColumnType.ctBoolean: return tbl.GetBooleanEx(columnIndex);
                case ColumnType.ctDate: return tbl.GetDateTimeEx(columnIndex);
                case ColumnType.ctGuid: return tbl.GetGuidEx(columnIndex);
                case ColumnType.ctInteger: return tbl.GetInteger(columnIndex);
                case ColumnType.ctString: return tbl.GetStringEx(columnIndex);
                case ColumnType.ctBinary: return tbl.GetBlobBinary(columnIndex);
                case ColumnType.ctImage: return tbl.GetBlobBitmap(columnIndex);
            }

            // Column types not listed above throw.
            throw new ArgumentException("Unknown Column Type");
        }

        /// <summary>
        /// Gets a data at the specified index and place it into a generic object, depending on the column type.
        /// </summary>
        /// <param name="tbl">The VistaDB table.</param>
        /// <param name="columnIndex">The index of column.</param>
        /// <returns>A string.</returns>
        public static string GetStringEx(this VistaDBTable tbl, int columnIndex)
        {
            return tbl.Columns[columnIndex].ColumnWidth > 1024 ? StringExtensions.Unescape(tbl.GetMemo(columnIndex)) : StringExtensions.Unescape(tbl.GetString(columnIndex));
        }
    }
}
