/*
 * Runs an interactive SQL-like console against an Esri file geodatabase. It opens a path typed by
 * the user, then reads commands in a loop and hands each to a handler that lists datasets,
 * describes tables or domains, runs SELECT or DELETE, or replays a command file. The open
 * Geodatabase in _gdb is the state all handlers share, and it must be open before any command
 * runs. ProcessLine decides whether text is complete; SELECT and DELETE FROM wait for a ';', so
 * callers keep appending lines and parsing again. Handlers build rows of strings plus column
 * widths for OutputResults to print aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Esri.FileGDB;

namespace SQLF
{
    class SQLHandler
    {
        /// <summary>
        /// Length cap for a cell value in DESC, DESC DOMAIN and SELECT output. Longer text is cut
        /// to 40 characters before column widths are computed, so only a header can make a column
        /// wider.
        /// </summary>
        private const int MaxLen = 40;

        /// <summary>
        /// Tells callers of ProcessLine whether more lines are needed before a statement can run,
        /// whether the command was handled, or whether the session should end.
        /// </summary>
        private enum ProcessLineResult
        {
            Incomplete = 0,
            Complete = 1,
            Exit = 2
        };

        /// <summary>
        /// The one open geodatabase that every command reads. Only OpenGDB sets it, and Execute
        /// closes it when the loop ends.
        /// </summary>
        private Geodatabase _gdb;

        /// <summary>
        /// Returns at once, without entering the loop, if the first path cannot be opened.
        /// ProcessLine runs each command itself, and this loop only uses its result to decide what
        /// to read next.
        /// </summary>
        public void Execute()
        {
            string sUserInput;

            Console.Write("Enter file gdb: ");
            sUserInput = Console.ReadLine();

            if (!OpenGDB(sUserInput)) return;

            Console.WriteLine("Connected.");

            while (true)
            {
                Console.Write("\nSQL> ");
                sUserInput = Console.ReadLine();
                // End of input ends the session as EXIT does, so the database is still closed.
                if (sUserInput == null) break;

                ProcessLineResult eLineResult = ProcessLine(sUserInput);

                if (eLineResult == ProcessLineResult.Exit) break;

                // Only Incomplete gets past here, which means a SELECT or DELETE FROM that has no
                // ';' yet.
                if (eLineResult == ProcessLineResult.Complete) continue;

                // Continuation lines are numbered from 2, as the first line was line 1. Each new
                // line is joined to the text so far with a space and the whole statement is parsed
                // again. End of input drops the unfinished statement.
                int iPrompt = 2;
                while (true)
                {
                    Console.Write(iPrompt.ToString().PadLeft(3) + "  ");
                    string sNextLine = Console.ReadLine();
                    if (sNextLine == null) break;
                    sUserInput = sUserInput + " " + sNextLine;
                    eLineResult = ProcessLine(sUserInput);
                    // Leaving this loop returns to the "SQL>" prompt. So does end of input, which
                    // drops the unfinished text.
                    if (eLineResult == ProcessLineResult.Complete) break;
                    iPrompt++;
                }
            }

            // Reached only after EXIT or end of input at the main prompt.
            _gdb.Close();
        }

        /// <summary>
        /// Opens the new database before closing the current one. A failed CONNECT therefore leaves
        /// the old connection in _gdb, still usable. On failure it prints the library's message and
        /// returns false.
        /// </summary>
        private bool OpenGDB(string sPath)
        {
            try
            {
                Geodatabase TempGDB = Geodatabase.Open(sPath);
                if (_gdb != null) _gdb.Close();
                _gdb = TempGDB;
            }
            catch (Exception e)
            {
                string sMsg = "Error opening file gdb:\n" + e.Message;
                Console.WriteLine(sMsg);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares an upper-cased copy of the trimmed text with command prefixes, in order.
        /// Handlers get the original-case text with no ';'. "DESC DOMAIN" must be tested before
        /// "DESC", or domain names would go to Describe as table names.
        /// </summary>
        private ProcessLineResult ProcessLine(string sCmd)
        {
            // Every ';' is removed wherever it appears, not only at the end.
            string sCmd2 = sCmd.Trim().Replace(";", "");
            string sU = sCmd2.ToUpper();

            // A blank line, or one holding only ';', counts as handled and does nothing.
            if (sU == "") return ProcessLineResult.Complete;

            if (sU == "EXIT")
            {
                return ProcessLineResult.Exit;
            }
            else if (sU == "HELP")
            {
                Help();
            }
            else if (StartsWith(sU, "CONNECT"))
            {
                Connect(sCmd2);
            }
            else if (StartsWith(sU, "LIST"))
            {
                List(sCmd2);
            }
            else if (StartsWith(sU, "DESC DOMAIN"))
            {
                DescribeDomain(sCmd2);
            }
            else if (StartsWith(sU, "DESC"))
            {
                Describe(sCmd2);
            }
            else if (StartsWith(sU, "SELECT") || StartsWith(sU, "DELETE FROM"))
            {
                // Tests the raw sCmd because sCmd2 has lost its ';'. For example, "SELECT * FROM
                // T" is Incomplete; adding "WHERE X = 1;" runs "SELECT * FROM T WHERE X = 1".
                if (!sCmd.Contains(';')) return ProcessLineResult.Incomplete;
                SelectOrDelete(sCmd2);
            }
            else if (StartsWith(sU, "@"))
            {
                // ExecuteFile calls ProcessLine for each line, so a file may contain further "@"
                // lines.
                ExecuteFile(sCmd2);
            }
            else
            {
                Console.WriteLine("Unknown command.");
            }

            return ProcessLineResult.Complete;
        }

        private void Help()
        {
            Console.WriteLine("Allowed commands:");
            Console.WriteLine("-----------------");
            Console.WriteLine("HELP");
            Console.WriteLine("CONNECT file_gdb_path");
            Console.WriteLine("LIST TABLES");
            Console.WriteLine("LIST FEATURECLASSES");
            Console.WriteLine("LIST DOMAINS");
            Console.WriteLine("DESC table_or_fclass");
            Console.WriteLine("DESC DOMAIN domain");
            Console.WriteLine("SELECT * FROM table_or_fclass [WHERE ...];");
            Console.WriteLine("SELECT fname[, fname2, ...] FROM table_or_fclass [WHERE ...];");
            Console.WriteLine("SELECT COUNT(*) FROM table_or_fclass [WHERE ...];");
            Console.WriteLine("SELECT DISTINCT(fname) FROM table_or_fclass [WHERE ...];");
            Console.WriteLine("DELETE FROM table_or_fclass [WHERE ...];");
            Console.WriteLine("@sql_file_path");
            Console.WriteLine("EXIT");
        }

        /// <summary>
        /// The path keeps its original case. With no path the user is prompted, and an empty answer
        /// cancels without touching the connection.
        /// </summary>
        private void Connect(string sCmd)
        {
            // Safe to cut by length because ProcessLine matched "CONNECT" at the start of the
            // trimmed text.
            string sPath = sCmd.Substring("CONNECT".Length).Trim();

            if (sPath == "")
            {
                Console.Write("Enter file gdb: ");
                sPath = Console.ReadLine();
                if (sPath == "") return;
            }

            if (OpenGDB(sPath))
                Console.WriteLine("Connected.");
            else
                Console.WriteLine("Previous connection maintained.");
        }

        /// <summary>
        /// The word after LIST is matched without regard to case. Names are upper-cased and printed
        /// sorted, and any other word prints "Unknown command.".
        /// </summary>
        private void List(string sCmd)
        {
            string sItem = sCmd.Substring("LIST".Length).Trim().ToUpper();
            List<string> Items = new List<string>();

            if (sItem == "TABLES")
            {
                // Tables are read only from the root path "\\". Each dataset path is cut to the
                // text after its last backslash, so "\\Parcels" becomes "PARCELS".
                string[] astrChildDatasets = _gdb.GetChildDatasets("\\", "Table");
                foreach (string sChildDataset in astrChildDatasets)
                {
                    string sTemp = sChildDataset.Substring(sChildDataset.LastIndexOf("\\") + 1);
                    Items.Add(sTemp.ToUpper());
                }
            }
            else if (sItem == "FEATURECLASSES")
            {
                // Includes feature classes inside feature datasets; see GetFeatureClasses.
                List<string> lstrFCList = GetFeatureClasses("\\");
                foreach (string sFC in lstrFCList)
                    Items.Add(sFC);
            }
            else if (sItem == "DOMAINS")
            {
                string[] astrChildDomains = _gdb.Domains;
                foreach (string sDomain in astrChildDomains)
                {
                    Items.Add(sDomain.ToUpper());
                }
            }
            else
            {
                Console.WriteLine("Unknown command.");
                return;
            }

            Items.Sort();
            foreach (string sItem2 in Items)
            {
                Console.WriteLine(sItem2);
            }
        }

        /// <summary>
        /// Prints one row per field: the name, "NOT NULL" or blank, and a type name. A library
        /// error, such as an unknown table, is printed rather than thrown.
        /// </summary>
        private void Describe(string sCmd)
        {
            string sTableName = sCmd.Substring("DESC".Length).Trim();
            if (sTableName == "") return;

            try
            {
                Table table = _gdb.OpenTable(sTableName);
                FieldInfo fieldInfoDescription = table.FieldInformation;

                List<List<string>> Results = new List<List<string>>();
                List<int> Widths = new List<int>();
                
                // Builds the header row and starting widths. The Null? column starts at 8 so "NOT
                // NULL" fits, and it never grows. Name and Type start at their header length and
                // grow to the longest value.
                List<string> Row = new List<string>();
                Row.Add("Name");
                Widths.Add(4);
                Row.Add("Null?");
                Widths.Add(8);
                Row.Add("Type");
                Widths.Add(4);
                Results.Add(Row);

                for (int i = 0; i < fieldInfoDescription.Count; i++)
                {
                    Row = new List<string>();
                    string sName = fieldInfoDescription.GetFieldName(i);
                    Row.Add(sName);
                    // Field names are not cut to MaxLen, so a long name widens the column in full.
                    if (sName.Length > Widths[0]) Widths[0] = sName.Length;
                    
                    bool bNullable = fieldInfoDescription.GetFieldIsNullable(i);
                    if (bNullable)
                        Row.Add("");
                    else
                        Row.Add("NOT NULL");

                    FieldType FT = fieldInfoDescription.GetFieldType(i);
                    string sType = "";
                    // A type not listed here leaves sType empty, which prints as a blank cell.
                    switch (FT)
                    {
                        case FieldType.BLOB:
                            sType = "BLOB";
                            break;
                        case FieldType.Date:
                            sType = "DATE";
                            break;
                        case FieldType.Double:
                            sType = "DOUBLE";
                            break;
                        case FieldType.Geometry:
                            sType = "GEOMETRY";
                            break;
                        case FieldType.GlobalID:
                            sType = "GLOBALID";
                            break;
                        case FieldType.GUID:
                            sType = "GUID";
                            break;
                        case FieldType.Integer:
                            sType = "INTEGER";
                            break;
                        case FieldType.OID:
                            sType = "OID";
                            break;
                        case FieldType.Raster:
                            sType = "RASTER";
                            break;
                        case FieldType.Single:
                            sType = "SINGLE";
                            break;
                        case FieldType.SmallInteger:
                            sType = "SMALLINTEGER";
                            break;
                        case FieldType.String:
                            // String fields show their length; a length of 50 gives "STRING(50)".
                            sType = "STRING(";
                            sType = sType + fieldInfoDescription.GetFieldLength(i).ToString() + ")";
                            break;
                        case FieldType.XML:
                            sType = "XML";
                            break;
                    }
                    if (sType.Length > MaxLen) sType = sType.Substring(0, MaxLen);
                    Row.Add(sType);
                    if (sType.Length > Widths[2]) Widths[2] = sType.Length;

                    Results.Add(Row);
                }

                // Closed before printing, since the rows are already plain strings.
                table.Close();

                OutputResults(Results, Widths);
            }
            catch (Exception e)
            {
                string sMsg = "Error describing " + sTableName + ":\n" + e.Message;
                Console.WriteLine(sMsg);
            }
        }

        /// <summary>
        /// Parses the domain's XML definition. With no CodedValues child it prints MinValue and
        /// MaxValue; otherwise it prints a Code/Value table.
        /// </summary>
        private void DescribeDomain(string sCmd)
        {
            string sDomainName = sCmd.Substring("DESC DOMAIN".Length).Trim();
            if (sDomainName == "") return;

            try
            {
                string xml = _gdb.GetDomainDefinition(sDomainName);
                byte[] rgBytes = Encoding.UTF8.GetBytes(xml);
                var mStream = new MemoryStream(rgBytes);
                XDocument doc = XDocument.Load(mStream);
                XElement xMinVal = null;
                XElement xMaxVal = null;
                XElement xCodedVals = null;

                XElement xRoot = doc.Root;

                // Matches the root's direct children by local name, so namespace prefixes don't
                // matter. The scan stops at the first CodedValues, so any MinValue or MaxValue
                // after it is not read.
                foreach (XElement xChild in xRoot.Elements())
                {
                    string sChild = xChild.Name.LocalName;
                    if (sChild == "CodedValues")
                    {
                        xCodedVals = xChild;
                        break;
                    }
                    else if (sChild == "MinValue")
                        xMinVal = xChild;
                    else if (sChild == "MaxValue")
                        xMaxVal = xChild;

                }

                // If MinValue or MaxValue is missing, reading its Value throws, and the catch
                // below prints the error.
                if (xCodedVals == null)
                {
                    Console.WriteLine("MinValue: " + xMinVal.Value);
                    Console.WriteLine("MaxValue: " + xMaxVal.Value);
                    return;
                }

                List<List<string>> Results = new List<List<string>>();
                List<int> Widths = new List<int>();
                
                List<string> Row = new List<string>();
                Row.Add("Code");
                Widths.Add(4);
                Row.Add("Value");
                Widths.Add(5);
                Results.Add(Row);

                // An entry adds a row only if it has both a Code and a Name child. Both values are
                // cut to MaxLen and widen their column.
                foreach (XElement xEntry in xCodedVals.Elements())
                {
                    XElement xCode = null;
                    XElement xName = null;

                    foreach (XElement x in xEntry.Elements())
                    {
                        string sElem = x.Name.LocalName;
                        if (sElem == "Code")
                            xCode = x;
                        else if (sElem == "Name")
                            xName = x;
                    }

                    if (xCode != null && xName != null)
                    {
                        Row = new List<string>();
                        string sCode = xCode.Value;
                        if (sCode.Length > MaxLen) sCode = sCode.Substring(0, MaxLen);
                        Row.Add(sCode);
                        if (sCode.Length > Widths[0]) Widths[0] = sCode.Length;
                        string sName = xName.Value;
                        if (sName.Length > MaxLen) sName = sName.Substring(0, MaxLen);
                        Row.Add(sName);
                        if (sName.Length > Widths[1]) Widths[1] = sName.Length;
                        Results.Add(Row);
                    }
                }

                OutputResults(Results, Widths);
            }
            catch (Exception e)
            {
                string sMsg = "Error describing " + sDomainName + ":\n" + e.Message;
                Console.WriteLine(sMsg);
            }
        }

        /// <summary>
        /// Splits the statement by hand into a field list, a table name and a where clause, calls
        /// Table.Search, then counts, deletes or formats the rows. Keywords are found in an
        /// upper-cased copy. The where text is cut from the original at the same offsets, so its
        /// literals keep their case.
        /// </summary>
        private void SelectOrDelete(string sCmd)
        {
            string sCommand = sCmd;
            string sUCommand = sCommand.ToUpper();
            bool bSelect = StartsWith(sUCommand, "SELECT");
            int iPos = sUCommand.IndexOf("FROM");

            if (iPos == -1)
            {
                Console.WriteLine("SQL error: 'FROM' expected");
                return;
            }

            // DELETE passes "*" as the field list. A SELECT list comes from the upper-cased copy,
            // so "name, id" becomes "NAME, ID".
            string sWhatToSelect = "*";
            if (bSelect)
            {
                sWhatToSelect = sUCommand.Substring(
                    "SELECT".Length, iPos - "SELECT".Length).Trim();
            }
            // Both copies are cut at the same offset to stay aligned. "SELECT * FROM Parcels WHERE
            // Zone = 'a'" leaves "Parcels WHERE Zone = 'a'" and its upper-case twin.
            iPos = iPos + "FROM".Length;
            sCommand = sCommand.Substring(iPos).Trim();
            sUCommand = sUCommand.Substring(iPos).Trim();

            string sTableName = "";
            // The table name runs up to the first space and is taken from the upper-case copy,
            // giving "PARCELS".
            iPos = sUCommand.IndexOf(" ");
            if (iPos == -1)
            {
                sTableName = sUCommand;
                sCommand = "";
                sUCommand = "";
            }
            else
            {
                sTableName = sUCommand.Substring(0, iPos);
                sCommand = sCommand.Substring(iPos).Trim();
                sUCommand = sUCommand.Substring(iPos).Trim();
            }

            // "1 = 1" matches every row, so a statement with nothing after the table selects or
            // deletes all rows. Text without WHERE is appended after "1 = 1". With WHERE,
            // everything after that five-letter keyword becomes the clause, for example "Zone =
            // 'a'".
            string sWhereClause = "1 = 1";
            if (sUCommand != "")
            {
                // WHERE ...
                iPos = sUCommand.IndexOf("WHERE");
                if (iPos == -1)
                    sWhereClause = sWhereClause + " " + sCommand;
                else
                    sWhereClause = sCommand.Substring(iPos + 5).Trim();
            }

            bool bCountStar = false;
            bool bDistinct = false;
            List<string> Cols = new List<string>();
            List<List<string>> Results = new List<List<string>>();
            List<int> Widths = new List<int>();
            HashSet<string> DistinctResults = new HashSet<string>();
            // SELECT asks for Recycle row instances and copies each row's values into strings.
            // DELETE asks for Unique ones and passes each row to Table.Delete.
            RowInstance RI = RowInstance.Unique;

            if (bSelect)
            {
                RI = RowInstance.Recycle;

                // Must match exactly, after upper-casing, with no inner spaces. The header is
                // "COUNT(*)", and Search fetches all fields because rows are only counted.
                if (sWhatToSelect == "COUNT(*)")
                {
                    bCountStar = true;
                    Cols.Add(sWhatToSelect);
                    Widths.Add(sWhatToSelect.Length);
                    Results.Add(Cols);
                    sWhatToSelect = "*";
                }
                else if (StartsWith(sWhatToSelect, "DISTINCT("))
                {
                    bDistinct = true;
                    // 9 is the length of "DISTINCT(", so "DISTINCT(ZONE)" yields "ZONE". That
                    // single field becomes the header and the field list for Search.
                    int iCloseParen = sWhatToSelect.IndexOf(")");
                    string sOneField = sWhatToSelect.Substring(9, iCloseParen - 9).Trim();
                    Cols.Add(sOneField);
                    Widths.Add(sOneField.Length);
                    Results.Add(Cols);
                    sWhatToSelect = sOneField;
                }
                else if (sWhatToSelect != "*")
                {
                    // Splits on commas and spaces and drops empty pieces: "NAME, ID" gives NAME
                    // and ID as headers. Search still receives the whole list string.
                    string[] astrColumns = sWhatToSelect.Split(new char[] { ',', ' ' });
                    foreach (string sColumn in astrColumns)
                    {
                        if (sColumn == "") continue;
                        Cols.Add(sColumn);
                        Widths.Add(sColumn.Length);
                    }
                    Results.Add(Cols);
                }
            }

            bool bFirstTimeForOutput = true;
            int iCount = 0;
            // Keyed without regard to case, as the column names were upper-cased above.
            Dictionary<string, FieldType> RowFieldTypes =
                new Dictionary<string,FieldType>(StringComparer.OrdinalIgnoreCase);
            Table table = null;
            
            try
            {
                table = _gdb.OpenTable(sTableName);
                // Search gets the field list, the where clause and the row-instance choice chosen
                // above.
                EnumRows ERs = table.Search(sWhatToSelect, sWhereClause, RI);

                foreach (Row r in ERs)
                {
                    // Counts every returned row, whether it is selected, deleted or only counted.
                    iCount = iCount + 1;

                    if (bCountStar)
                    {
                        continue;
                    }

                    if (!bSelect)
                    {
                        table.Delete(r);
                        continue;
                    }

                    FieldInfo fieldInfoDescription = r.FieldInformation;
                    int iColCount = fieldInfoDescription.Count;

                    // On the first row only, records each returned field's type by name. For
                    // "SELECT *" it also builds the header from those names, as no header row was
                    // added before.
                    if (bFirstTimeForOutput)
                    {
                        for (int i = 0; i < iColCount; i++)
                        {
                            string sName = fieldInfoDescription.GetFieldName(i);
                            FieldType FT = fieldInfoDescription.GetFieldType(i);
                            RowFieldTypes[sName] = FT;
                        }
                        if (Cols.Count == 0)
                        {
                            for (int i = 0; i < iColCount; i++)
                            {
                                string sName = fieldInfoDescription.GetFieldName(i);
                                Cols.Add(sName);
                                Widths.Add(sName.Length);
                            }
                            Results.Add(Cols);
                        }
                        bFirstTimeForOutput = false;
                    }

                    iColCount = Cols.Count;
                    List<string> RowVals = new List<string>();

                    for (int i = 0; i < iColCount; i++)
                    {
                        string sName = Cols[i];
                        // A listed column not among the returned fields aborts the whole
                        // statement; the catch prints only the error.
                        if (!RowFieldTypes.ContainsKey(sName))
                            throw new Exception("Invalid field name: " + sName);
                        FieldType FT = RowFieldTypes[sName];
                        string sVal = "";

                        // Null values print as empty cells.
                        if (r.IsNull(sName))
                        {
                            RowVals.Add(sVal);
                            continue;
                        }

                        // BLOB, Geometry and Raster print only their type name. GlobalID and OID
                        // are read with calls that take no field name. Dates and numbers use
                        // ToString with the current culture.
                        switch (FT)
                        {
                            case FieldType.BLOB:
                                // unsupported
                                sVal = "BLOB";
                                break;
                            case FieldType.Date:
                                DateTime date_val = r.GetDate(sName);
                                sVal = date_val.ToString();
                                break;
                            case FieldType.Double:
                                double double_val = r.GetDouble(sName);
                                sVal = double_val.ToString();
                                break;
                            case FieldType.Geometry:
                                sVal = "GEOMETRY";
                                break;
                            case FieldType.GlobalID:
                                Guid globalid_val = r.GetGlobalID();
                                sVal = globalid_val.ToString();
                                break;
                            case FieldType.GUID:
                                Guid guid_val = r.GetGUID(sName);
                                sVal = guid_val.ToString();
                                break;
                            case FieldType.Integer:
                                Int32 int_val = r.GetInteger(sName);
                                sVal = int_val.ToString();
                                break;
                            case FieldType.OID:
                                Int32 oid_val = r.GetOID();
                                sVal = oid_val.ToString();
                                break;
                            case FieldType.Raster:
                                // unsupported
                                sVal = "RASTER";
                                break;
                            case FieldType.Single:
                                float single_val = r.GetFloat(sName);
                                sVal = single_val.ToString();
                                break;
                            case FieldType.SmallInteger:
                                Int16 shortval = r.GetShort(sName);
                                sVal = shortval.ToString();
                                break;
                            case FieldType.String:
                                sVal = r.GetString(sName);
                                break;
                            case FieldType.XML:
                                sVal = r.GetXML(sName);
                                break;
                        }

                        // Cut to MaxLen first, so a long value widens column i to at most 40.
                        if (sVal.Length > MaxLen) sVal = sVal.Substring(0, MaxLen);
                        if (sVal.Length > Widths[i]) Widths[i] = sVal.Length;

                        // DISTINCT has one column. The set merges repeated values, and the break
                        // skips RowVals for the row.
                        if (bDistinct)
                        {
                            DistinctResults.Add(sVal);
                            break;
                        }

                        RowVals.Add(sVal);
                    } // columns

                    if (!bDistinct)
                        Results.Add(RowVals);

                } // rows

                // COUNT(*) prints a header and one count row even when zero rows match. Column 0
                // widens if the number is longer than "COUNT(*)".
                if (bCountStar)
                {
                    Cols = new List<string>();
                    string sCount = iCount.ToString();
                    Cols.Add(sCount);
                    Results.Add(Cols);
                    if (sCount.Length > Widths[0]) Widths[0] = sCount.Length;

                    OutputResults(Results, Widths);
                }
                else if (!bSelect)
                {
                    // DELETE reports its count, with the singular form for one row.
                    if (iCount == 1)
                        Console.WriteLine("1 row deleted.");
                    else
                        Console.WriteLine(iCount.ToString() + " rows deleted.");
                }
                else if (iCount == 0)
                {
                    // An empty SELECT prints no header, only this message.
                    Console.WriteLine("no rows selected");
                }
                else
                {
                    if (bDistinct)
                    {
                        // The distinct values are sorted, and iCount becomes their number, so the
                        // summary counts distinct values rather than matched rows.
                        List<string> sSortedVals = new List<string>();
                        foreach (string sVal in DistinctResults)
                        {
                            sSortedVals.Add(sVal);
                        }
                        sSortedVals.Sort();
                        iCount = sSortedVals.Count;
                        foreach (string sVal in sSortedVals)
                        {
                            List<string> sVals = new List<string>();
                            sVals.Add(sVal);
                            Results.Add(sVals);
                        }
                    }
                    Console.WriteLine("");
                    OutputResults(Results, Widths);
                    // The summary line appears only for more than one row.
                    if (iCount > 1)
                        Console.WriteLine("\n" + iCount.ToString() + " rows selected.");
                }
            }
            catch (Exception e)
            {
                string sMsg = "Error executing SQL:\n" + e.Message;
                Console.WriteLine(sMsg);
            }
            finally
            {
                // Runs on success and on error. table is still null if OpenTable threw.
                if (table != null) table.Close();
            }
        }

        /// <summary>
        /// Lines are joined with a space, as typed continuation lines are. A ';' ends a SELECT or
        /// DELETE. Other commands are complete on one line.
        /// </summary>
        private void ExecuteFile(string sCmd)
        {
            // The path is everything after the leading '@', trimmed.
            string sPath = sCmd.Substring(1).Trim();
            
            try
            {
                using (StreamReader sr = new StreamReader(sPath))
                {
                    string sLine;
                    string sSQL = "";
                    while ((sLine = sr.ReadLine()) != null)
                    {
                        // Each line is joined with a leading space, which ProcessLine trims away.
                        sSQL = sSQL + " " + sLine;
                        ProcessLineResult eLineResult = ProcessLine(sSQL);

                        // EXIT in a file stops reading the file only. ProcessLine then returns
                        // Complete for the "@" line, so the session goes on.
                        if (eLineResult == ProcessLineResult.Exit)
                            break;

                        // Any result but Incomplete clears the buffer. A statement still open at
                        // end of file is dropped.
                        if (eLineResult != ProcessLineResult.Incomplete)
                            sSQL = "";
                    }
                }
            }
            catch (Exception e)
            {
                string sMsg = "Error executing SQL file: \n" + e.Message;
                Console.WriteLine(sMsg);
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive prefix test; callers pass upper-cased text. The length check
        /// keeps Substring from throwing on short input, so "LIS" against "LIST" returns false.
        /// </summary>
        private bool StartsWith(string sCmd, string sKeyword)
        {
            if (sCmd.Length < sKeyword.Length) return false;
            return sCmd.Substring(0, sKeyword.Length) == sKeyword;
        }

        /// <summary>
        /// Prints each row with each cell padded to its column's width and followed by a space.
        /// After the first row, the header, it prints a dash line matching every width. With widths
        /// [4,5], the header "Code","Value" prints "Code Value " and then "---- ----- ". PadRight
        /// never cuts, so widths must already fit every cell.
        /// </summary>
        private void OutputResults(List<List<string>> Results, List<int> Widths)
        {
            bool bFirstTime = true;

            foreach (List<string> Result in Results)
            {
                StringBuilder SB = new StringBuilder();

                for (int i = 0; i < Result.Count; i++)
                {
                    string sVal = Result[i];
                    SB.Append(sVal.PadRight(Widths[i]));
                    SB.Append(" ");
                }

                Console.WriteLine(SB.ToString());

                if (bFirstTime)
                {
                    StringBuilder SBColWidths = new StringBuilder();
                    foreach (int iWidth in Widths)
                    {
                        SBColWidths.Append("".PadRight(iWidth, '-'));
                        SBColWidths.Append(" ");
                    }
                    Console.WriteLine(SBColWidths.ToString());
                    bFirstTime = false;
                }
            }
        }

        /// <summary>
        /// Returns upper-cased names of feature classes directly under sPath. Only at the root "\\"
        /// does it also call itself for each feature dataset, adding those classes to the same flat
        /// list. Nested calls go no deeper, since their path is not the root. A null list from the
        /// library counts as empty.
        /// </summary>
        private List<string> GetFeatureClasses(string sPath)
        {
            List<string> lstrResults = new List<string>();

            string[] astrChildDatasets = _gdb.GetChildDatasets(sPath, "Feature Class");

            if (astrChildDatasets != null)
                foreach (string sChildDataset in astrChildDatasets)
                {
                    string sTemp = sChildDataset.Substring(sChildDataset.LastIndexOf("\\") + 1);
                    lstrResults.Add(sTemp.ToUpper());
                }

            if (sPath != "\\")
                return lstrResults;

            astrChildDatasets = _gdb.GetChildDatasets(sPath, "Feature Dataset");
            if (astrChildDatasets != null)
                foreach (string sChildDataset in astrChildDatasets)
                {
                    List<string> lstrFCList = GetFeatureClasses(sChildDataset);
                    foreach (string sFC in lstrFCList)
                    {
                        // Names from the nested call are already cut after the last backslash, so
                        // this cut leaves them as they are.
                        string sTemp = sFC.Substring(sFC.LastIndexOf("\\") + 1);
                        lstrResults.Add(sTemp.ToUpper());
                    }
                }

            return lstrResults;
        }

    }
}
