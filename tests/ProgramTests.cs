/*
 * Runs the built analyzer executable under mono as a separate process and checks its console
 * output and exit code. One test saves trace files into tables on a server started by
 * SqlServerStandIn and reads the rows back. The other checks that conflicting flags are refused
 * with exit code 1. Run waits for the process to end and returns all of its standard output.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Plugin.Framework;

namespace BackEnd.Tests
{
    public class ProgramTests
    {
        static string Run(string arguments, out int exitCode)
        {
            // The executable is expected next to the test assembly, in the base directory.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalbemexTraceAnalyzer.exe");
            // The path is quoted so that a base directory containing spaces stays a single
            // argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot block
                // the child process.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                exitCode = p.ExitCode;
                return output;
            }
        }

        [Fact]
        public void TraceFileIsSavedIntoATable()
        {
            RecentConnection server = SqlServerStandIn.Start();
            int code;
            // -S names the server, -D the database and -T the target table.
            string output = Run("trace.xml -saveastable -S " + server.ServerName + " -D traces -T t1", out code);
            Assert.Equal(0, code);
            Assert.Contains("2 rows saved", output);

            DataTable saved = new DatabaseServices().ExecuteSql(server, "SELECT * FROM t1 ORDER BY RowNumber");
            Assert.Equal(2, saved.Rows.Count);
            Assert.Equal(0, saved.Rows[0]["RowNumber"]);
            Assert.Equal(12, saved.Rows[0]["EventClass"]);
            // Row numbers start at 0 in file order, and Duration comes back as a 64-bit integer,
            // hence 1520L.
            Assert.Equal(1520L, saved.Rows[0]["Duration"]);
            Assert.Equal(1, saved.Rows[1]["RowNumber"]);
            Assert.Equal("UPDATE t SET a = 1", saved.Rows[1]["TextData"]);
            // A column the event does not carry is stored as NULL.
            Assert.True(saved.Rows[1].IsNull("BinaryData"));

            // a trace that carries its own RowNumber column after others
            string numbered = Path.GetTempFileName();
            File.WriteAllText(numbered, "<TraceData><Events><Event name=\"SQL:BatchCompleted\"><Column name=\"TextData\">SELECT 1</Column>"
                + "<Column name=\"RowNumber\">7</Column><Column name=\"SPID\">53</Column></Event></Events></TraceData>");
            // This file's own RowNumber comes after TextData, yet TextData and SPID must still
            // land in their own columns.
            Assert.Contains("1 rows saved", Run("\"" + numbered + "\" -saveastable -S " + server.ServerName + " -D traces -T t2", out code));
            File.Delete(numbered);
            saved = new DatabaseServices().ExecuteSql(server, "SELECT * FROM t2");
            Assert.Equal("SELECT 1", saved.Rows[0]["TextData"]);
            Assert.Equal(53, saved.Rows[0]["SPID"]);
        }

        [Fact]
        public void CommandLineConflictsAreRefused()
        {
            int code;
            // Each conflict prints its message and exits with code 1: -saveastable together with
            // -report, -report without the options it needs, and -saveastable without both -D and
            // -T.
            Assert.Contains("-saveastable flag can not be used in conjunction with -report flag", Run("trace.xml -saveastable -report", out code));
            Assert.Equal(1, code);
            Assert.Contains("-report option should be used with conjunction", Run("-report -D db", out code));
            Assert.Equal(1, code);
            Assert.Contains("-D and -T", Run("trace.xml -saveastable -S localhost -D db", out code));
            Assert.Equal(1, code);
        }
    }
}
