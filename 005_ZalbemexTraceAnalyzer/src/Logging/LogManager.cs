/*
 * Holds one shared LogManager instance whose information and fatal-error methods accept their
 * arguments and do nothing with them.
 */
using System;

namespace Zalbemex.TraceAnalyzer.Logging
{
    public class LogManager
    {
        private static LogManager _manager = new LogManager();

        public static LogManager Instance { get { return _manager; } }

        public void WriteInformation ( string category, string message)
        {
        }

        public void WriteFatal(Exception ex)
        {
        }

	}
}
