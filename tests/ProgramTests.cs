using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zalbemex.TraceAnalyzer.ClientTools.Trace;
using Zalbemex.TraceAnalyzer.TraceReader;

namespace BackEnd.Tests
{
    public class ProgramTests
    {
        static string Run(string arguments, out int exitCode)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalbemexTraceAnalyzer.exe");
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                exitCode = p.ExitCode;
                return output;
            }
        }

        [Fact]
        public void TraceFileIsReadWithNamesAndValues()
        {
            TraceFile reader = new TraceFile();
            reader.InitializeAsReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trace.xml"));

            Assert.Equal("EventClass", reader.GetSchemaTable().Rows[0][0]);
            Assert.True(reader.Read());
            Assert.Equal("SQL:BatchCompleted", reader.GetValue(reader.GetOrdinal("EventClass")));
            Assert.Equal("1520", reader.GetValue(reader.GetOrdinal("Duration")));
            Assert.True(reader.Read());
            Assert.Equal("54", reader.GetValue(reader.GetOrdinal("SPID")));
            Assert.Null(reader.GetValue(reader.GetOrdinal("Reads")));
            Assert.False(reader.Read());
            reader.Close();
            Assert.True(reader.IsClosed);
        }

        [Fact]
        public void SaveTableWithoutServerFailsAtTheConnection()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trace.xml");
            Assert.Throws<SqlException>(() =>
                new TraceReaderController().SaveTable(file, "localhost", "traces", "dbo", "t1", "", ""));
        }

        [Fact]
        public void ProgramReportsTheConnectionError()
        {
            int code;
            string output = Run("trace.xml -saveastable -S localhost -D traces -T t1", out code);
            Assert.StartsWith("Error: ", output);
            Assert.NotEqual(0, code);
        }

        [Fact]
        public void CommandLineConflictsAreRefused()
        {
            int code;
            Assert.Contains("-saveastable flag can not be used in conjunction with -report flag", Run("trace.xml -saveastable -report", out code));
            Assert.Equal(1, code);
            Assert.Contains("-report option should be used with conjunction", Run("-report -D db", out code));
            Assert.Equal(1, code);
            Assert.Contains("-D and -T", Run("trace.xml -saveastable -S localhost -D db", out code));
            Assert.Equal(1, code);
        }
    }
}
