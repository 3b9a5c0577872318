/*
 * Tests the Tracer plugin and its factory. InstalledTraces answers the plugin's SQL by matching
 * text fragments in the query: it returns small fixed tables and throws for anything it does not
 * recognise. The constructor registers it as the database service for every test and resets the
 * factory's private maxTraceNumber, from which the default trace name is derived. One test
 * registers the real DatabaseServices instead and reads procedures from SqlServerStandIn's msdb
 * file. Together the tests check plugin creation, the properties dialog, licence refusal, and how
 * installed procedures become plugins with states, parameters and the next default name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zalbemex.DbTools.Common;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Plugins.Tracer;
using Zalbemex.DbTools.Plugins.Tracer.Forms;

namespace BackEnd.Tests
{
    public class TracerTests
    {
        /// <summary>
        /// Prefix of the installed procedure names; each guid is appended to it.
        /// </summary>
        const string Proc = "_ZalbeMex_DbTools_Tracer_Trace";

        /// <summary>
        /// The host's database service as a server would answer it whose traces' procedures ran:
        /// the states that the SQL Server stand-in, which runs no procedure, cannot give. GONE's
        /// procedure is encrypted and BAD's text cannot be read.
        /// </summary>
        class InstalledTraces : IDatabaseServices
        {
            /// <summary>
            /// Procedure names that the sysobjects query returns, in the order the guids were
            /// given.
            /// </summary>
            string[] _names;

            public InstalledTraces(params string[] guids)
            {
                _names = new string[guids.Length];
                for (int i = 0; i < guids.Length; i++)
                    _names[i] = Proc + guids[i];
            }

            /// <summary>
            /// Each branch keys on a fragment of the query text, and the first match wins.
            /// </summary>
            public DataTable ExecuteSql(RecentConnection connection, string sql)
            {
                if (sql.Contains("SERVERPROPERTY"))
                    return Table("v", "10.0.1600.22");
                if (sql.Contains("net_address"))
                    return Table("key", "00155D010203");
                if (sql.Contains("sysobjects"))
                    return Table("name", _names);
                // Each procedure name maps to a trace id; NEW answers -1.
                if (sql.Contains("GetTraceIdRUN")) return Table("TraceId", 2);
                if (sql.Contains("GetTraceIdPAUSE")) return Table("TraceId", 3);
                if (sql.Contains("GetTraceIdGONE")) return Table("TraceId", 4);
                if (sql.Contains("GetTraceIdNEW")) return Table("TraceId", -1);
                // Trace 2 answers 1, trace 3 answers 0, and trace 4 gets an empty table; the tests
                // expect these to read as Running, Paused and Finished.
                if (sql.Contains("fn_trace_getinfo(2)")) return Table("value", 1);
                if (sql.Contains("fn_trace_getinfo(3)")) return Table("value", 0);
                if (sql.Contains("fn_trace_getinfo(4)")) return Table("value");
                // The trailing quote matches the name as it ends inside the query's string
                // literal. BAD's text query falls through to the throw.
                if (sql.Contains("syscomments") && !sql.Contains("BAD'"))
                {
                    DataTable text = new DataTable();
                    text.Columns.Add("encrypted", typeof(bool));
                    text.Columns.Add("text", typeof(string));
                    // Only GONE's text is flagged encrypted. RUN's text names Trace9 and the
                    // others Trace7, so the highest number is 9 and the next default name becomes
                    // Trace10.
                    text.Rows.Add(sql.Contains("GONE'"), "-- [FILE_NAME]=['/traces/Trace" + (sql.Contains("RUN'") ? 9 : 7) + "']");
                    return text;
                }
                throw new InvalidOperationException("no such procedure");
            }

            static DataTable Table(string column, params object[] values)
            {
                DataTable table = new DataTable();
                // An empty value list still needs a column type, so it falls back to int and the
                // table has no rows.
                table.Columns.Add(column, values.Length > 0 ? values[0].GetType() : typeof(int));
                foreach (object value in values)
                    table.Rows.Add(value);
                return table;
            }
        }

        public TracerTests()
        {
            // xUnit creates a new class instance for each test, so this runs again before every
            // test and undoes the real service that one test registers.
            ApplicationServices.RegisterService(typeof(IDatabaseServices), new InstalledTraces("RUN", "PAUSE", "GONE", "NEW"));
            // each test starts as a new host would, with no trace numbers seen
            typeof(PluginFactory).GetField("maxTraceNumber", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        }

        [Fact]
        public void FactoryMakesAPluginWithItsTracePropertiesDialog()
        {
            PluginFactory factory = new PluginFactory();
            // A new instance starts in the New state and points back at its factory.
            Plugin plugin = (Plugin)factory.CreatePluginInstance();
            Assert.Equal(Plugin.PluginState.New, plugin.State);
            Assert.Equal("Tracer", plugin.DisplayName);
            Assert.Same(factory, plugin.PluginFactory);
            Assert.IsType<PluginControl>(plugin.GetWindow());
            Assert.Equal(16, factory.PluginImage16x16.Width);
            Assert.NotNull(factory.MainIcon);
            Assert.NotNull(factory.SettingsControl);

            using (StartTraceForm form = new StartTraceForm(plugin))
            {
                PluginControl panel = Assert.IsType<PluginControl>(form.Controls[0]);
                ListView parameters = (ListView)panel.Controls[1];
                // The dialog's parameter list shows the default trace name in its first row.
                Assert.Equal(PluginFactory.GetDefaultTraceName(), parameters.Items[0].SubItems[1].Text);
                Assert.Equal("Trace Properties", form.Text);

                form.Show();
                ((Button)form.CancelButton).PerformClick();
                Assert.False(form.Visible);
                Assert.Equal(DialogResult.Cancel, form.DialogResult);
            }
        }

        [Fact]
        public void LicenceWithAKeyIsRefused()
        {
            PluginFactory factory = new PluginFactory();
            RecentConnection conn = new RecentConnection();
            Assert.False(factory.CheckLicense(conn));
            Assert.ThrowsAny<Exception>(() => factory.VerifyLicense(conn));
            Assert.ThrowsAny<Exception>(() => factory.ConfirmLicense(conn));
        }

        [Fact]
        public void InstalledTracesAreReadFromTheServersMsdb()
        {
            ApplicationServices.RegisterService(typeof(IDatabaseServices), new DatabaseServices());
            // Start copies msdb.xml into a new data folder, so the installed procedures are read
            // from that file.
            List<IPlugin> plugins = new PluginFactory().GetInstalledInstances(SqlServerStandIn.Start("msdb.xml"));
            Assert.Equal(2, plugins.Count);

            Plugin trace = (Plugin)plugins[0];
            Assert.Equal("0A1B2C3D4E5F", trace.InstanceGuid);
            // the stand-in runs no procedure, so the state query fails
            Assert.Equal(Plugin.PluginState.Sheduled, trace.State);
            Assert.Equal("/var/traces/Trace3", trace.DisplayName);
            // Settings parsed from the procedure text are stored as strings, and a setting the
            // text lacks reads as null.
            Assert.Equal("5", trace.Parameters["MAX_FILE_SIZE"]);
            Assert.Null(trace.Parameters["STOP_TIME"]);
            Assert.True(trace.HasSchemaSupport);

            // the procedure text is split over two syscomments rows, joined in colid order
            List<Plugin.EventInfo> events = (List<Plugin.EventInfo>)trace.Parameters["EVENTS"];
            // Events keep their order from the text, and filters are keyed by column code with two
            // values each.
            Assert.Equal(new Plugin.EventInfo[] { new Plugin.EventInfo(12, 1), new Plugin.EventInfo(12, 13), new Plugin.EventInfo(12, 14), new Plugin.EventInfo(13, 1), new Plugin.EventInfo(13, 12) }, events.ToArray());
            Dictionary<int, Plugin.FilterInfo> filters = (Dictionary<int, Plugin.FilterInfo>)trace.Parameters["FILTERS"];
            Assert.Single(filters);
            Assert.Equal("10", filters[12].Value1);
            Assert.Equal("NOT LIKE,Profiler%", filters[12].Value2);

            Assert.Equal("/var/traces/Locks", plugins[1].DisplayName);
            // After Trace3 has been read, the next default name is Trace4, one past the highest
            // number seen; the Locks trace carries no number.
            Assert.Equal("Trace4", PluginFactory.GetDefaultTraceName());
        }

        [Fact]
        public void InstalledTraceStatesComeFromTheirTraceIds()
        {
            // An empty connection is enough here because InstalledTraces ignores the connection.
            List<IPlugin> plugins = new PluginFactory().GetInstalledInstances(new RecentConnection());
            Assert.Equal(4, plugins.Count);

            Plugin running = (Plugin)plugins[0];
            Assert.Equal("RUN", running.InstanceGuid);
            Assert.Equal(Plugin.PluginState.Running, running.State);
            Assert.Equal(2, running.TraceId);
            Assert.Equal(Plugin.PluginState.Paused, ((Plugin)plugins[1]).State);
            Assert.Equal(Plugin.PluginState.Finished, ((Plugin)plugins[2]).State);
            Assert.Equal(Plugin.PluginState.Finished, ((Plugin)plugins[3]).State);

            // the encrypted procedure of GONE gives no settings; the highest number sets the next name
            Assert.False(((Plugin)plugins[2]).Parameters.ContainsKey("FILE_NAME"));
            Assert.Equal("/traces/Trace7", plugins[3].DisplayName);
            Assert.Equal("Trace10", PluginFactory.GetDefaultTraceName());

            // a trace whose procedure cannot be read fails the whole list
            ApplicationServices.RegisterService(typeof(IDatabaseServices), new InstalledTraces("RUN", "BAD", "NEW"));
            // One unreadable procedure makes the whole call throw ApplicationException, with no
            // partial list returned.
            Assert.Throws<ApplicationException>(() => new PluginFactory().GetInstalledInstances(new RecentConnection()));
        }
    }
}
