/*
 * Command-line tool that saves a trace file into a database table. It exits with 0 after printing
 * the row count, 1 for bad arguments, and 2 when saving throws.
 */
using System;
using Zalbemex.DbTools.Common;
using Zalbemex.TraceAnalyzer.CmdTools;
using Zalbemex.TraceAnalyzer.TraceReader;

namespace Zalbemex.TraceAnalyzer
{
    class Program
    {
        static int Main(string[] args)
        {
            if (!CmdLineParser.ValidateCommandLine())
            {
                return 1;
            }

            if (!CmdLineParser.HasParam("SAVEASTABLE"))
            {
                Console.WriteLine("Usage: ZalbemexTraceAnalyzer.exe <trace file> -saveastable -S server -D db [-O owner] -T table [-U user -P password]");
                return 1;
            }

            RecentConnection conn = CmdLineParser.ParamConnection;
            if (conn == null)
            {
                Console.WriteLine("Parameters error: -saveastable needs the trace table (-D and -T).");
                return 1;
            }

            try
            {
                // The first argument is read as the trace file path; if args is empty, the
                // resulting exception is caught below and reported with exit code 2.
                int rows = new TraceReaderController().SaveTable(args[0], conn.ServerName, conn.DatabaseName,
                    conn.TableOwnerName, conn.TableName, conn.UserName, conn.Password);
                Console.WriteLine(rows + " rows saved.");
                return 0;
            }
            catch (Exception ex)
            {
                // Only the first line of the innermost exception's message is printed; for
                // example, "Login failed.\nDetails" becomes "Error: Login failed.".
                Console.WriteLine("Error: " + ex.GetBaseException().Message.Split('\n')[0].Trim());
                return 2;
            }
        }
    }
}
