/*
 * These tests drive SQLHandler end to end by redirecting Console input and output, then check the
 * printed text, including column padding, against expected fragments. Each test works in its own
 * temporary folder on a fresh copy of sample.gdb, so DELETE in one test cannot change what another
 * sees. Run answers the opening path prompt and feeds the commands. It returns everything printed,
 * and the input itself is never echoed.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace SQLF.Tests
{
    /// <summary>
    /// Types commands into the console as a user does, each test on its own copy of sample.gdb:
    /// table Samples, feature classes Wells and Hydro\Streams, domains WellStatus and DepthRange.
    /// </summary>
    public class ConsoleTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own random
        /// folder, and Dispose removes it.
        /// </summary>
        private readonly string _sDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string _sGdb;

        public ConsoleTests()
        {
            // The culture is fixed so that numbers print as "0.25" and dates as "03/01/2024
            // 10:30:00", which is what the assertions expect; a culture that uses decimal commas
            // would print other text.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            _sGdb = CopySample("sample.gdb");
        }

        public void Dispose()
        {
            // The recursive delete also removes extra copies such as other.gdb and any script
            // files a test wrote.
            Directory.Delete(_sDir, true);
        }

        private string CopySample(string sName)
        {
            string sGdb = Path.Combine(_sDir, sName);
            Directory.CreateDirectory(sGdb);
            string sSample = Path.Combine(AppContext.BaseDirectory, "sample.gdb");
            // Directory.GetFiles is not recursive, so only the files directly inside sample.gdb
            // are copied.
            foreach (string sFile in Directory.GetFiles(sSample))
                File.Copy(sFile, Path.Combine(sGdb, Path.GetFileName(sFile)));
            return sGdb;
        }

        /// <summary>
        /// Answers "Enter file gdb:" with sGdb, types the lines, and returns all the console printed.
        /// </summary>
        private static string Run(string sGdb, params string[] astrLines)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            // Every line, the last one included, ends with a newline. For example, Run(g, "EXIT")
            // types "g\nEXIT\n".
            Console.SetIn(new StringReader(sGdb + "\n" + string.Join("\n", astrLines) + "\n"));
            Console.SetOut(output);
            // The console streams are restored even when Execute throws, so a failing test does
            // not leave later tests reading or writing the redirected streams.
            try
            {
                new SQLHandler().Execute();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        private static void AssertLines(string sOutput, params string[] astrLines)
        {
            // Only presence is checked: fragments may appear in any order and overlap.
            foreach (string sLine in astrLines)
                Assert.Contains(sLine, sOutput);
        }

        [Fact]
        public void GoodPathConnectsAndExitEnds()
        {
            // Because input is not echoed, the answer "Connected." follows the prompt on the same
            // line. EXIT itself prints nothing.
            Assert.Equal("Enter file gdb: Connected.\n\nSQL> ", Run(_sGdb, "EXIT"));
            // Input that runs out without EXIT, even inside a statement, ends the session too.
            Assert.EndsWith("SQL> SAMPLES\n\nSQL> ", Run(_sGdb, "LIST TABLES"));
            // The second and third lines of an unfinished statement get the numbered prompts "  2
            // " and "  3  ". When input runs out, no result table appears, only a new "SQL> ".
            Assert.EndsWith("SQL>   2    3  \nSQL> ", Run(_sGdb, "SELECT name", "FROM samples"));
        }

        [Fact]
        public void BadPathAtStartEndsTheProgram()
        {
            string sOutput = Run(Path.Combine(_sDir, "none.gdb"), "LIST TABLES", "EXIT");
            // The remaining LIST TABLES and EXIT lines are never read, because a bad path at start
            // ends the program without any prompt.
            Assert.StartsWith("Enter file gdb: Error opening file gdb:\n", sOutput);
            Assert.Contains("none.gdb", sOutput);
            Assert.DoesNotContain("SQL>", sOutput);
        }

        [Fact]
        public void HelpListsTheCommands()
        {
            // The lower-case "help" shows that command words are matched regardless of case.
            AssertLines(Run(_sGdb, "help", "EXIT"),
                "Allowed commands:\n-----------------\nHELP\nCONNECT file_gdb_path\n",
                "DESC DOMAIN domain\n", "@sql_file_path\nEXIT\n");
        }

        [Fact]
        public void ConnectSwitchesToAnotherGdb()
        {
            string sOther = CopySample("other.gdb");
            // A separate session empties Wells in the other copy, so the two counts below (3, then
            // 0) prove that CONNECT really switched files.
            Run(sOther, "DELETE FROM wells;", "EXIT");

            string sOutput = Run(_sGdb, "SELECT COUNT(*) FROM wells;", "CONNECT " + sOther,
                "SELECT COUNT(*) FROM wells;", "EXIT");
            AssertLines(sOutput, "SQL> COUNT(*) \n-------- \n3        \n", "SQL> Connected.\n",
                "SQL> COUNT(*) \n-------- \n0        \n");
        }

        [Fact]
        public void ConnectToBadPathKeepsTheOpenGdb()
        {
            string sNone = Path.Combine(_sDir, "none.gdb");
            string sOutput = Run(_sGdb, "CONNECT " + sNone, "LIST TABLES", "EXIT");
            // After the failed CONNECT, LIST TABLES still shows SAMPLES from the first file.
            AssertLines(sOutput, "SQL> Error opening file gdb:\n", "none.gdb",
                "\nPrevious connection maintained.\n\nSQL> SAMPLES\n");
        }

        [Fact]
        public void ListShowsTablesFeatureClassesAndDomainsSorted()
        {
            string sOutput = Run(_sGdb, "LIST TABLES", "list featureclasses", "LIST DOMAINS", "EXIT");
            // Names are printed upper-case and sorted. STREAMS is listed even though it sits
            // inside Hydro.
            AssertLines(sOutput, "SQL> SAMPLES\n\nSQL> STREAMS\nWELLS\n\nSQL> DEPTHRANGE\nWELLSTATUS\n");
        }

        [Fact]
        public void DescShowsFieldsWithNotNullAndTypes()
        {
            string sOutput = Run(_sGdb, "DESC samples", "DESC WELLS", "EXIT");
            // Each column is as wide as its longest entry or header, plus one space. OBJECTID and
            // NOT NULL set 8, and SMALLINTEGER sets 12. Nullable fields leave Null? blank, and
            // strings show their length, as in STRING(30).
            AssertLines(sOutput, "SQL> Name     Null?    Type         \n-------- -------- ------------ \n",
                "OBJECTID NOT NULL OID", "Name     NOT NULL STRING(30)", "Depth             INTEGER",
                "Grade             SMALLINTEGER", "Ratio             DOUBLE", "Weight            SINGLE",
                "Taken             DATE", "Ref               GUID", "GlobalID          GLOBALID",
                "Notes             XML", "SHAPE             GEOMETRY", "Name              STRING(20)");
        }

        [Fact]
        public void DescDomainShowsCodedValuesOrRange()
        {
            string sOutput = Run(_sGdb, "DESC DOMAIN wellstatus", "DESC DOMAIN DEPTHRANGE", "EXIT");
            // A coded-value domain prints a Code/Value table, with Value 6 wide because of
            // "Active"; a range domain prints its bounds instead.
            AssertLines(sOutput, "SQL> Code Value  \n---- ------ \n1    Active \n2    Capped \n3    Dry    \n",
                "SQL> MinValue: 0\nMaxValue: 500\n");
        }

        [Fact]
        public void DescOfMissingTableOrDomainIsAnError()
        {
            string sOutput = Run(_sGdb, "DESC rivers", "DESC DOMAIN colours", "EXIT");
            AssertLines(sOutput, "SQL> Error describing rivers:\n", "SQL> Error describing colours:\n");
        }

        [Fact]
        public void UnknownCommandIsReported()
        {
            string sOutput = Run(_sGdb, "DROP TABLE samples", "LIST VIEWS", "EXIT");
            // Splitting on the message gives one more part than there are occurrences: 3 parts
            // means both commands were rejected.
            Assert.Equal(2, sOutput.Split("SQL> Unknown command.\n").Length - 1);
        }

        [Fact]
        public void SelectFieldsWithWhereShowsValuesOfEachType()
        {
            string sOutput = Run(_sGdb,
                "SELECT name, depth, grade, ratio, weight, taken, ref, globalid, notes, objectid "
                + "FROM samples WHERE depth > 40;",
                "SELECT name FROM samples WHERE depth > 1000;", "EXIT");
            // Listed field names are shown upper-cased. NAME is 7 wide because of "Charlie".
            Assert.Contains("NAME    DEPTH GRADE RATIO WEIGHT TAKEN               REF      ", sOutput);
            // The GlobalID value is generated, so only its pattern is matched.
            Assert.Matches(@"Alpha   120   3     0\.25  1\.5    03/01/2024 10:30:00 "
                + @"11111111-2222-3333-4444-555555555555 [0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12} "
                + @"<note>first</note> 1 ", sOutput);
            // Null values print as blanks padded to the column's width. After TAKEN, 38 spaces are
            // one separator, the 36-wide blank REF and one more separator. 20 spaces are a
            // separator, the 18-wide blank NOTES and a separator.
            Assert.Matches(@"\nCharlie 300   3     1\.75  0\.5    11/02/2023 00:00:00 {38}[0-9a-f-]{36} {20}3 ",
                sOutput);
            AssertLines(sOutput, "\n3 rows selected.\n", "SQL> no rows selected\n");
        }

        [Fact]
        public void SelectStarShowsEveryColumn()
        {
            // SELECT * keeps stored names and table order. A feature with a shape shows GEOMETRY,
            // and W3 shows a blank. Depth 12 prints without decimals.
            AssertLines(Run(_sGdb, "SELECT * FROM wells;", "EXIT"), "SHAPE    OBJECTID Name Status Depth \n",
                "GEOMETRY 1        W1   1      30.5  \n", "\n         3        W3   1      12    \n");
        }

        [Fact]
        public void CountStarCountsMatchingRows()
        {
            AssertLines(Run(_sGdb, "SELECT COUNT(*) FROM samples WHERE grade = 3;", "EXIT"),
                "SQL> COUNT(*) \n-------- \n2        \n");
        }

        [Fact]
        public void DistinctShowsSortedUniqueValues()
        {
            // DISTINCT values come back sorted ascending, and the row count counts distinct
            // values.
            AssertLines(Run(_sGdb, "SELECT DISTINCT(grade) FROM samples;", "EXIT"),
                "GRADE \n----- \n1     \n2     \n3     \n\n3 rows selected.\n");
        }

        [Fact]
        public void DeleteRemovesRowsForGood()
        {
            // Alpha and Charlie are the two grade-3 rows.
            Assert.Contains("SQL> 2 rows deleted.\n",
                Run(_sGdb, "DELETE FROM samples WHERE grade = 3;", "EXIT"));
            // A new session on the same copy proves the deletion was written to disk.
            string sOutput = Run(_sGdb, "SELECT name FROM samples;", "EXIT");
            AssertLines(sOutput, "Bravo \nDelta \n\n2 rows selected.\n");
            Assert.DoesNotContain("Alpha", sOutput);
        }

        [Fact]
        public void StatementTypedOverSeveralLines()
        {
            // The statement runs once the line ending in ";" arrives.
            AssertLines(Run(_sGdb, "SELECT name", "FROM samples", "WHERE depth > 100;", "EXIT"),
                "SQL>   2    3  \nNAME    \n------- \nAlpha   \nCharlie \n");
        }

        [Fact]
        public void FileRunsStatementsOverSeveralLinesUntilExit()
        {
            string sFile = Path.Combine(_sDir, "script.sql");
            File.WriteAllText(sFile, "SELECT name\nFROM samples\nWHERE depth > 100;\nEXIT\nLIST TABLES\n");
            string sOutput = Run(_sGdb, "@" + sFile, "LIST DOMAINS", "EXIT");
            AssertLines(sOutput, "NAME    \n------- \nAlpha   \nCharlie \n", "SQL> DEPTHRANGE\n");
            // EXIT inside the script ends only the script. Its LIST TABLES never runs, while the
            // session goes on to LIST DOMAINS.
            Assert.DoesNotContain("SAMPLES", sOutput);
        }

        [Fact]
        public void SelectErrorsAreReported()
        {
            string sOutput = Run(_sGdb, "SELECT name samples;", "SELECT name FROM samples WHERE depth >>> 3;",
                "SELECT colour FROM samples;", "@" + Path.Combine(_sDir, "none.sql"), "EXIT");
            // A missing FROM is caught before the query runs, and the bad operator's message comes
            // from the query engine. The unknown field is named upper-cased, and a missing script
            // file reports its path.
            AssertLines(sOutput, "SQL> SQL error: 'FROM' expected\n",
                "SQL> Error executing SQL:\nSQL Expression Parsing Error",
                "SQL> Error executing SQL:\nInvalid field name: COLOUR\n",
                "SQL> Error executing SQL file: \n", "none.sql");
        }
    }
}
