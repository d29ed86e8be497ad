/*
 * Reads and writes semicolon-separated files in Windows-1252 encoding: a permission list both
 * ways, and logs on export only. Import runs on the thread pool. It reads a header that must have
 * 3 or 6 columns, and in 6-column mode, outside Freelocker builds, it renames the three categories
 * from header cells before reading any row. Each row's UID is turned into a 20-character hex
 * string, checked against earlier rows, and passed to PermissionViewModel.ValidateData. Both
 * Export overloads write a header and then one line per item, and they report any exception as
 * false instead of throwing.
 */
using MobileNfcReader.Gui.Properties;
using MobileNfcReader.Gui.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace MobileNfcReader.Gui.Models
{

    internal class ParseException : Exception
    {
        public int LineNumber { get; private set; }

        public ParseException(int lineNumber, string message) : base(message)
        {
            LineNumber = lineNumber;
        }
    }


    internal class CSVExportImport
    {
        /// <summary>
        /// Marks a UID cell as a decimal number instead of hex. Import matches it
        /// case-insensitively, so 'D' also works, and export writes it in decimal mode.
        /// </summary>
        public static readonly char DecimalPrefix = 'd';

        /// <summary>
        /// Both import and export use the same code page, so an exported file is read back with the
        /// same character mapping.
        /// </summary>
        private static readonly Encoding FileEncoding = Encoding.GetEncoding(1252);
        private static readonly char ColumnSeparator = ';';


        /// <summary>
        /// Formats the OnImportFailed resource with the line number, adds a blank line and the
        /// detail text, and always throws. Callers rely on this, for example by splitting a header
        /// that would be null if this returned.
        /// </summary>
        private static void ThrowParseException(int lineNumber, string detailMessage)
        {
            string message = string.Format(Resources.OnImportFailed, lineNumber);
            message += "\n\n";
            message += detailMessage;

            throw new ParseException(lineNumber, message);
        }

        /// <summary>
        /// Imports a .csv file containing a permission list.
        /// Expected format: "UID;Last Name;First Name".
        /// </summary>
        /// <param name="sourcePath">Path to the file which should be imported</param>
        /// <returns>List containing the imported data</returns>
        public static async Task<List<IReadOnlyDictionary<string, string>>> Import(string sourcePath)
        {
            // The inner lambda is async because category saves are awaited, and Task.Run unwraps
            // the inner task so the caller gets the list directly.
            return await Task.Run(async () =>
            {
                // Set when a row repeats an earlier UID. The loop then stops, and after the file
                // is closed a plain Exception with no line number is thrown.
                bool duplicateUid = false;
                // Fixed by the header, after which every data row must have 6 columns if this is
                // true and 3 if it is false.
                bool attributeColumnsDetected = false;
                List<IReadOnlyDictionary<string, string>> permissions = new List<IReadOnlyDictionary<string, string>>();

                // FileShare.ReadWrite lets the file open even while another process holds it open
                // for writing.
                using (FileStream fileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fileStream, FileEncoding))
                {
                    // Counts every physical line, including skipped blank ones, so error messages
                    // match the line numbers seen in the file.
                    int lineNumber = 1;

                    // Read header
                    string line = reader.ReadLine();
                    // An empty file (null) and an empty first line both count as a missing header.
                    if (string.IsNullOrEmpty(line))
                    {
                        ThrowParseException(lineNumber, Resources.OnImportFailedNoHeader);
                    }

                    // The header width picks the mode. Six columns outside Freelocker builds means
                    // UID, last name, first name and three category names; three columns means
                    // names only; anything else fails, including 6 columns in a Freelocker build.
                    string[] parts = line.Split(ColumnSeparator);

                    // Accept another optional column for each category attribute
                    if (parts.Length == 6 && App.CompileMode != AppCompileMode.Freelocker)
                    {
                        attributeColumnsDetected = true;
                        // +3 to skip uid, last name and first name
                        for (int i = 0; i < 3; ++i)
                        {
                            // Only update category name if a category name is imported and not empty
                            if (!string.IsNullOrWhiteSpace(parts[i + 3]))
                            {
                                // Category ids are the strings "0" to "2", and header cell i+3
                                // renames category i; a blank cell keeps the current name. These
                                // saves happen before any row is read, so a later row failure does
                                // not reverse them.
                                CategoryViewModel category = MainViewModel.Instance.CategoryById[i.ToString()];
                                category.Name = parts[i + 3].Trim();
                                await MainViewModel.Instance.SaveCategoryAsync(category);
                            }
                        }
                    }
                    else if (parts.Length != 3)
                    {
                        ThrowParseException(lineNumber, Resources.OnImportFailedColumns);
                    }

                    // ReadLine returns null at end of file, which ends the loop.
                    while ((line = reader.ReadLine()) != null)
                    {
                        ++lineNumber;

                        // Skip empty lines
                        if (line == "")
                        {
                            // Only truly empty lines are skipped. A line of spaces splits into one
                            // column and fails the column check.
                            continue;
                        }

                        // Split up the line
                        parts = line.Split(ColumnSeparator);

                        if (parts.Length == 3 || parts.Length == 6)
                        {
                            // Each row must match the header's width; for example, a 3-column row
                            // after a 6-column header throws.
                            if ((parts.Length == 6) != attributeColumnsDetected)
                            {
                                ThrowParseException(lineNumber, Resources.OnImportFailedInconsistendColumns);
                            }

                            // Spaces are removed so grouped hex such as "04 A1 B2" reads as
                            // "04A1B2".
                            string uidString = parts[0].Replace(" ", "");

                            // Recognize decimal UIDs
                            if (uidString.Length > 0 && char.ToLowerInvariant(uidString[0]) == DecimalPrefix)
                            {
                                BigInteger uidBigInt = 0;
                                // NumberStyles.None allows digits only, with no sign, spaces or
                                // group separators, so "d-5" or a bare "d" fails. A valid value
                                // becomes upper-case hex padded to at least 20 digits; for
                                // example, "d255" becomes "000000000000000000FF".
                                if (!BigInteger.TryParse(uidString.Substring(1, uidString.Length - 1), NumberStyles.None, CultureInfo.InvariantCulture, out uidBigInt))
                                {
                                    ThrowParseException(lineNumber, Resources.OnImportFailedUIDNotInteger);
                                }

                                uidString = uidBigInt.ToString("X20");
                                // Keeps only the low 20 hex digits. This removes the extra leading
                                // 0 that BigInteger's hex format adds when the top digit is 8 or
                                // higher, as with twenty F digits. It also silently cuts larger
                                // numbers: 16^20 (a 1 followed by 20 zeros) becomes twenty zeros.
                                if (uidString.Length > 20)
                                {
                                    uidString = uidString.Substring(uidString.Length - 20, 20);
                                }
                            }

                            // Hex UIDs longer than 20 characters are rejected, and shorter ones
                            // are left-padded with zeros to exactly 20. For example, "04A1B2" gets
                            // 14 leading zeros, and an empty cell becomes twenty zeros.
                            if (uidString.Length > 20)
                            {
                                ThrowParseException(lineNumber, Resources.OnImportFailedUIDTooLong);
                            }
                            else if (uidString.Length < 20)
                            {
                                uidString = new string(Enumerable.Repeat('0', 20 - uidString.Length).ToArray()) + uidString;
                            }

                            // Detect whether the UID already exists in the imported data
                            if (permissions.Any(item => item["Uid"] == uidString))
                            {
                                duplicateUid = true;
                                break;
                            }

                            // The keys Uid, LastName and FirstName, plus Category0 to Category2 in
                            // 6-column mode, form the dictionary returned to callers. Names are
                            // kept untrimmed, while category values are trimmed.
                            Dictionary<string, string> permission = new Dictionary<string, string>();
                            permission.Add("Uid", uidString);
                            permission.Add("LastName", parts[1]);
                            permission.Add("FirstName", parts[2]);

                            if (parts.Length == 6)
                            {
                                // Offset i by three because first three columns store uid, last name and first name
                                for (int i = 0; i < 3; ++i)
                                {
                                    permission.Add("Category" + i, parts[i + 3].Trim());
                                }
                            }

                            // A row that fails validation aborts the whole import, and no rows are
                            // returned.
                            if (!PermissionViewModel.ValidateData(permission))
                            {
                                ThrowParseException(lineNumber, Resources.OnImportFailedInvalidateData);
                            }

                            permissions.Add(permission);
                        }
                        else
                        {
                            // Any other width fails at this line, for example a row whose name
                            // contains an extra ';'.
                            ThrowParseException(lineNumber, Resources.OnImportFailedColumns);
                        }
                    }
                }

                // Checked after the using block, so the file is already closed when this is
                // thrown.
                if (duplicateUid)
                {
                    // Import aborted because a duplicate uid was found
                    throw new Exception(Resources.OnImportFailedMultipleUid);
                }

                return permissions;
            });
        }


        /// <summary>
        /// Exports a list of <see cref="PermissionViewModel"/> into a .csv file which can be opened in Excel.
        /// </summary>
        /// <param name="permissions">List which should be exported</param>
        /// <param name="destinationPath">Full path to the destination file</param>
        /// <returns>True if export was done without errors, False otherwise</returns>
        public static async Task<bool> Export(IEnumerable<PermissionViewModel> permissions, string destinationPath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // Passing false for append overwrites an existing file. Any exception from
                    // here on, including one while reading view model values, becomes a false
                    // result, and part of the file may already be written.
                    using (StreamWriter stream = new StreamWriter(destinationPath, false, FileEncoding))
                    {
                        StringBuilder line = new StringBuilder();

                        // Add header: UID;Last Name;First Name
                        line.Append(Resources.LabelPermissionUid).Append(ColumnSeparator);
                        line.Append(Resources.LabelLastName).Append(ColumnSeparator);
                        // Outside Freelocker builds, three category names follow without a
                        // trailing separator, so the header splits into the 6 fields Import
                        // expects in attribute mode.
                        line.Append(Resources.LabelFirstName).Append(ColumnSeparator);

                        if (App.CompileMode != AppCompileMode.Freelocker)
                        {
                            for (int i = 0; i < 3; ++i)
                            {
                                // Uses the same "0" to "2" category ids as the import, so category
                                // names round-trip through the header.
                                line.Append(MainViewModel.Instance.CategoryById[i.ToString()].Name);

                                if (i < 2)
                                {
                                    line.Append(ColumnSeparator);
                                }
                            }
                        }

                        stream.WriteLine(line.ToString());
                        line.Clear();

                        // Add rows: <UID>;<Last Name>;<First Name>
                        foreach (PermissionViewModel permission in permissions)
                        {
                            // Decimal mode writes 'd' plus UidDecimal so Import converts it back
                            // to hex. Otherwise the hex Uid is written with its spaces removed.
                            if (SettingsViewModel.Instance.IsDecimalModeEnabled)
                            {
                                line.Append(DecimalPrefix).Append(permission.UidDecimal).Append(ColumnSeparator);
                            }
                            else
                            {
                                line.Append(permission.Uid.Replace(" ", "")).Append(ColumnSeparator);
                            }
                            line.Append(permission.LastName).Append(ColumnSeparator);
                            line.Append(permission.FirstName).Append(ColumnSeparator);

                            if (App.CompileMode != AppCompileMode.Freelocker)
                            {
                                for (int i = 0; i < 3; ++i)
                                {
                                    AttributeViewModel attribute = permission.SelectedAttributeByCategoryId[i.ToString()];
                                    // A category with no selection leaves its cell empty but still
                                    // writes the separator, keeping the row at six columns.
                                    if (attribute != AttributeViewModel.NONE)
                                    {
                                        line.Append(attribute.Value);
                                    }

                                    if (i < 2)
                                    {
                                        line.Append(ColumnSeparator);
                                    }
                                }
                            }

                            stream.WriteLine(line.ToString());
                            line.Clear();
                        }
                    }
                }
                catch
                {
                    return false;
                }

                return true;
            });
        }


        /// <summary>
        /// Exports a list of logs.
        /// </summary>
        /// <param name="logs">Logs which should be exported</param>
        /// <param name="destinationPath">Full path to the destination file</param>
        /// <returns>True if export was done without errors, False otherwise</returns>
        public static async Task<bool> Export(IEnumerable<LogViewModel> logs, string destinationPath)
        {
            return await Task.Run(() =>
            {
                try
                {
                    using (StreamWriter stream = new StreamWriter(destinationPath, false, FileEncoding))
                    {
                        StringBuilder line = new StringBuilder();

                        // Add header: Record Index;Date;Action;Permission Uid;Permission Name
                        line.Append(Resources.LogColumnRecordIndex).Append(ColumnSeparator);
                        line.Append(Resources.LogColumnDate).Append(ColumnSeparator);
                        line.Append(Resources.LogColumnAction).Append(ColumnSeparator);
                        line.Append(Resources.LogColumnPermissionUid).Append(ColumnSeparator);
                        // The last header column has no trailing separator, giving five columns
                        // per line.
                        line.Append(Resources.LogColumnPermissionName);

                        stream.WriteLine(line.ToString());
                        line.Clear();

                        // Add rows: <Record Index>;<Timestamp>;<Action>;<Uid>;<Name>
                        foreach (LogViewModel log in logs)
                        {
                            line.Append(log.RecordIndexString).Append(ColumnSeparator);
                            // Uses a fixed order of year, month and day followed by 24-hour time,
                            // instead of the culture's default date format.
                            line.Append(log.Timestamp.ToString("yyyy.MM.dd HH:mm:ss")).Append(ColumnSeparator);
                            line.Append(log.ActionString).Append(ColumnSeparator);
                            if (SettingsViewModel.Instance.IsDecimalModeEnabled)
                            {
                                // An empty decimal UID leaves the cell empty instead of writing a
                                // bare 'd'. The separator is still written so the row keeps five
                                // columns.
                                if (log.PermissionUidDecimal.Length > 0)
                                {
                                    line.Append(DecimalPrefix).Append(log.PermissionUidDecimal);
                                }
                                line.Append(ColumnSeparator);
                            }
                            else
                            {
                                line.Append(log.PermissionUid).Append(ColumnSeparator);
                            }
                            line.Append(log.PermissionName);

                            stream.WriteLine(line.ToString());
                            line.Clear();
                        }
                    }
                }
                catch
                {
                    return false;
                }

                return true;
            });
        }
    }
}
