/*
 * Acts as the host's plugin factory for SQL Server traces: it reports fixed command names and
 * images, creates Plugin instances, and gates licensing on a key read from the server, the network
 * address of the SQL Agent process. GetInstalledInstances finds the trace procedures in msdb by
 * name prefix and calls FillPluginInfo for each, which takes the state from the server's trace
 * metadata and parses settings stored in the procedure text as [NAME]=[value] markers. A static
 * counter, shared by every factory, records the highest TraceN file name seen, and
 * GetDefaultTraceName proposes the next one.
 */
using System;
using System.Collections.Generic;
using Zalbemex.DbTools.Plugin.Framework;
using Zalbemex.DbTools.Plugins.Tracer.Properties;
using Zalbemex.DbTools.Common;
using System.Data;
using System.Windows.Forms;
using Zalbemex.Licensing;
using Zalbemex.DbTools.Plugins.Tracer.AppSettings.Controls;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Reflection;
using Zalbemex.DbTools.Plugins.Tracer.Resources;

namespace Zalbemex.DbTools.Plugins.Tracer
{
    public class PluginFactory : IPluginFactory
    {
        /// <summary>
        /// Created once with the factory; SettingsControl hands back this same instance on every
        /// call.
        /// </summary>
        LockLoggerSettingsCtrl _settingsCtrl = new LockLoggerSettingsCtrl();

        #region IPluginFactory Members

        public string FileCommandNameOpenFile
        {
            get { return string.Empty; }
        }

        public string DatabaseCommandName
        {
            get { return string.Empty; }
        }

        public string ServerCommandName
        {
            get { return "Create new trace"; }
        }

        public string ServerCommandNameInstall
        {
            get { return "Create new trace"; }
        }

        public string ServerCommandNameOpen
        {
            get { return "Trace "; }
        }

        public string SettingsSectionName
        {
            get { return string.Empty; }
        }

        public System.Configuration.ApplicationSettingsBase Settings
        {
            get { return AppSettings.LockLoggerSettings.Default; }
        }

        public Guid PluginId
        {
            // Parsed anew on each read, but the text is constant, so every call yields the same
            // identifier.
            get { return Guid.Parse("{54E2298C-EF54-4731-B514-E0A4A022D164}"); }
        }

        public IPlugin CreatePluginInstanceFromFile()
        {
            return null;
        }

        /// <summary>
        /// The factory reference is set before Init, and PluginCreated fires only after Init
        /// returns, so subscribers receive an initialized instance; with no subscribers the event
        /// is skipped.
        /// </summary>
        public IPlugin CreatePluginInstance()
        {
            Plugin res = new Plugin();
            res.PluginFactory = this;
            res.Init();
            
            if (PluginCreated != null)
                PluginCreated(res, EventArgs.Empty);

            return res;
        }

        public IPlugin CreatePluginInstance(RecentConnection conn)
        {
            Plugin res = new Plugin();
            res.PluginFactory = this;
            res.Init(conn);

            if (PluginCreated != null)
                PluginCreated(res, EventArgs.Empty);

            return res;
        }

        public System.Drawing.Image PluginImage24x24
        {
            get { return Properties.Resources.Trace32x32.ToBitmap(); }
        }

        public System.Drawing.Image PluginImage16x16
        {
            get { return Properties.Resources.Trace16x16.ToBitmap(); }
        }

        public event EventHandler PluginCreated;

        public Zalbemex.DbTools.Common.AppSettings.ISettingsUserControl SettingsControl
        {
            get { return _settingsCtrl; }
        }

        /// <summary>
        /// Assigning through a variable makes the final SELECT return exactly one row, the address
        /// of a matching SQL Agent process or NULL when none is connected, which is why callers can
        /// index Rows[0]. With several matches the last row assigned wins, and convert to varchar
        /// without a length keeps at most 30 characters.
        /// </summary>
        private const string SQL_GetServerSIK = "DECLARE @key varchar(256) " +
            "SELECT @key=convert(varchar,net_address) FROM master.dbo.sysprocesses " +
            "WHERE program_name LIKE 'SQLAgent%' SELECT @key";
        /// <summary>
        /// Name prefix of the per-trace procedures in msdb; the remainder of each name is the
        /// instance guid.
        /// </summary>
        private const string TRACE_PROC_NAME = "_ZalbeMex_DbTools_Tracer_Trace";

        public bool IsPluginInstalled(RecentConnection conn)
        {
            return false;
        }

        /// <summary>
        /// Returns null when conn is null, when the key is NULL (after a warning box naming the
        /// plugin), or when anything throws, since the catch swallows every exception; otherwise it
        /// returns the licence manager's result for the server key.
        /// </summary>
        public LicenseInfo CheckLicenseWithFullResult(RecentConnection conn, bool reload, bool disableUI)
        {
            try
            {
                if (conn != null)
                {
                    IDatabaseServices dbServices = (IDatabaseServices)ApplicationServices.GetService(typeof(IDatabaseServices));
                    if (dbServices == null)
                        throw new System.ApplicationException("IDatabaseServices interface not imlpemented by host environment.");

                    DataTable dt = dbServices.ExecuteSql(conn, SQL_GetServerSIK);
                    if (dt.Rows[0].IsNull(0))
                    {
                        MessageBox.Show(string.Format(Strings.Error_CheckLicense_SqlAgent, Strings.PLUGIN_NAME),
                            Strings.PLUGIN_NAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                    else
                    {
                        string key = (string)dt.Rows[0][0];
                        LicenseInfo info = LicenseManager.CheckLicense(key, reload, disableUI);
                        return info;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public bool CheckLicense(RecentConnection conn)
        {
            try
            {
                // Passing false twice asks for no reload and does not disable the UI.
                LicenseInfo info = CheckLicenseWithFullResult(conn, false, false);
                if (info != null)
                {
                    // True only when a result exists and both its check-failed and user-canceled
                    // flags are false; a missing result or any exception gives false.
                    return !((bool)LicenseManager.GetProperty(info, "_ISLICENSECHECKFAILED"))
                        && !((bool)LicenseManager.GetProperty(info, "_USERCANCELED"));
                }
            }
            catch
            {
            }
            return false;
        }

        public System.Drawing.Icon MainIcon
        {
            get { return Properties.Resources.Main; }
        }

        public string PluginName
        {
            get { return Strings.PLUGIN_NAME; }
        }

        /// <summary>
        /// Unlike the check methods, nothing here is caught: a missing service, a failing query or
        /// a NULL key, which cannot be cast to string, reaches the caller.
        /// </summary>
        public void ConfirmLicense(RecentConnection conn)
        {
            if (conn == null)
                return;

            IDatabaseServices dbServices = (IDatabaseServices)ApplicationServices.GetService(typeof(IDatabaseServices));
            if (dbServices == null)
                throw new System.ApplicationException("IDatabaseServices interface not imlpemented by host environment.");

            DataTable dt = dbServices.ExecuteSql(conn, SQL_GetServerSIK);
            string key = (string)dt.Rows[0][0];

            LicenseManager.ConfirmLicense(key);
        }

        /// <summary>
        /// Reads the key the same way as ConfirmLicense and passes it to the verify call, with the
        /// same uncaught failures.
        /// </summary>
        public void VerifyLicense(RecentConnection conn)
        {
            if (conn == null)
                return;

            IDatabaseServices dbServices = (IDatabaseServices)ApplicationServices.GetService(typeof(IDatabaseServices));
            if (dbServices == null)
                throw new System.ApplicationException("IDatabaseServices interface not imlpemented by host environment.");

            DataTable dt = dbServices.ExecuteSql(conn, SQL_GetServerSIK);
            string key = (string)dt.Rows[0][0];

            LicenseManager.VerifyLicense(key);
        }
        
        /// <summary>
        /// A failure partway is thrown to the caller with what went wrong, not a partial list.
        /// </summary>
        public List<IPlugin> GetInstalledInstances(RecentConnection conn)
        {
            List<IPlugin> plugins = new List<IPlugin>();
            try
            {
                IDatabaseServices dbServices = (IDatabaseServices)ApplicationServices.GetService(typeof(IDatabaseServices));
                if (dbServices == null)
                    throw new System.ApplicationException("IDatabaseServices interface not imlpemented by host environment.");

                // Every msdb object whose name begins with the trace-procedure prefix counts as
                // one installed trace instance.
                DataTable dt = dbServices.ExecuteSql(conn,
                    "USE msdb " +
                    "SELECT * FROM msdb..sysobjects WHERE name like '" + TRACE_PROC_NAME + "%'");

                string guid;
                Plugin pl;
                foreach (DataRow row in dt.Rows)
                {
                    // Strips the prefix, e.g. the prefix followed by ABC yields the guid ABC,
                    // which then names the procedures FillPluginInfo queries.
                    guid = ((string)row["name"]).Substring(TRACE_PROC_NAME.Length);

                    pl = new Plugin();
                    pl.PluginFactory = this;
                    // Init runs before FillPluginInfo, which clears Parameters first, so the list
                    // ends up holding only what is read from the server.
                    pl.Init(conn);
                    FillPluginInfo(dbServices, conn, guid, pl);
                    plugins.Add(pl);
                }
            }
            catch (Exception ex)
            {
                throw new System.ApplicationException("The installed traces could not be read: " + ex.Message, ex);
            }
            return plugins;
        }

        /// <summary>
        /// Sets the state in three steps: the trace id from the guid's GetTraceId procedure, then
        /// the server's status for that id, then parameters parsed from the trace procedure's text.
        /// An id below zero or no status row gives Finished, status 1 gives Running, any other
        /// status Paused, and any exception in these queries gives Sheduled; TraceId is assigned
        /// only in the Running and Paused cases.
        /// </summary>
        internal void FillPluginInfo(IDatabaseServices dbServices, RecentConnection conn, string guid, Plugin pl)
        {
            pl.Parameters.Clear();
            pl.InstanceGuid = guid;

            // Получение статуса и идентификатора трассировки
            DataTable dt;
            int traceId;
            try
            {
                // The guid sits inside a bracket-quoted name, so any ] in it is doubled to keep
                // the identifier closed.
                dt = dbServices.ExecuteSql(conn,
                    "USE msdb " +
                    "exec [_ZalbeMex_DbTools_Tracer_GetTraceId" + guid.Replace("]", "]]") + "]"
                    );

                traceId = (int)dt.Rows[0]["TraceId"];

                // Еще не создана трассировка?
                if (traceId < 0)
                {
                    pl.State = Plugin.PluginState.Finished;
                }
                else
                {

                    //, status 0=stop, 1=run
                    dt = dbServices.ExecuteSql(conn,
                        "select * " +
                        "from ::fn_trace_getinfo(" + traceId.ToString() + ") " +
                        "where property=5"
                        );

                    // Не удалось получить информацию о трассировке? --- Она была удалена (создавалась давно)
                    if (dt.Rows.Count == 0)
                    {
                        pl.State = Plugin.PluginState.Finished;
                    }
                    else
                    {
                        pl.TraceId = traceId;

                        int traceStatus = (int)dt.Rows[0]["value"];
                        if (traceStatus == 1)
                            pl.State = Plugin.PluginState.Running;
                        else
                            pl.State = Plugin.PluginState.Paused;
                    }
                }
            }
            catch
            {
                pl.State = Plugin.PluginState.Sheduled;
            }

            // Получение параметров трассировки
            string procText = GetProcedureText(dbServices, conn, TRACE_PROC_NAME + guid);
            // An encrypted procedure's settings cannot be read, so the trace keeps its state alone.
            if (procText == null)
                return;

            // get file name without extension
            // Surrounding single quotes are stripped, e.g. 'C:\t\Trace3' becomes C:\t\Trace3.
            string fileName = GetTraceParam(procText, "FILE_NAME").Trim('\'');
            // add info to params
            pl.Parameters.Add("FILE_NAME", fileName);

            // возможная корректирующая FILE_NAME для предотвращения появления Trace с одинаковыми именами
            CheckMaxTraceNumber(fileName);

            // Each parameter below is added even when its marker is absent, with a null value;
            // FILE_NAME above differs, since a null result there makes Trim throw.
            ReadParam(pl, procText, "ADD_SUFFIX");
            ReadParam(pl, procText, "MAX_FILE_SIZE");
            ReadParam(pl, procText, "TRACE_FILE_ROLLOVER");

            // Values are stored as the raw text between the brackets; no conversion happens here,
            // so numbers, flags and dates stay strings.
            ReadParam(pl, procText, "STOP_TIME");
            ReadParam(pl, procText, "COPY_TO_TABLE");
            ReadParam(pl, procText, "DELETE_FILE");
            ReadParam(pl, procText, "DATABASE");
            ReadParam(pl, procText, "TABLE");

            ReadParam(pl, procText, "DURATION_ON");
            ReadParam(pl, procText, "SECOND");
            ReadParam(pl, procText, "MINUTE");
            ReadParam(pl, procText, "HOUR");

            ReadParam(pl, procText, "START_NOW");
            ReadParam(pl, procText, "START_DATE");
            ReadParam(pl, procText, "START_TIME");

            ReadParam(pl, procText, "EVERY_DAY");

            ReadParam(pl, procText, "WAIT_LOCK");
            ReadParam(pl, procText, "WAIT_DEADLOCK");
            ReadParam(pl, procText, "WAIT_LOCK_OR_DEADLOCK");

            // Events and filters come last, each read from its own numbered marker series.
            ReadEventsInfo(procText, pl);
            ReadFiltersInfo(procText, pl);
        }

        private void ReadParam(Plugin pl, string procText, string paramName)
        {
            pl.Parameters.Add(paramName, GetTraceParam(procText, paramName));
        }

        /// <summary>
        /// Joins the procedure's syscomments rows in colid order, because a long definition is
        /// stored across several rows. Returns null as soon as any row is marked encrypted, and an
        /// empty string when the name matches no object.
        /// </summary>
        private string GetProcedureText(IDatabaseServices dbServices, RecentConnection conn, string procName)
        {
            string procText = string.Empty;

            // The name is embedded as a string literal for OBJECT_ID, so single quotes are
            // doubled.
            string sql =
                "USE msdb " +
                "SELECT encrypted, colid, text " +
                "FROM syscomments WHERE id = OBJECT_ID('" + procName.Replace("'", "''") + "') " +
                "ORDER BY colid";
            DataTable dt = dbServices.ExecuteSql(conn, sql);
            foreach (DataRow row in dt.Rows)
            {
                bool encrypted = (bool)row["encrypted"];
                if (encrypted)
                    return null;

                procText += (string)row["text"];
            }

            return procText;
        }

        /// <summary>
        /// Reads markers EVENTS0, EVENTS1 and so on until the first missing index, so a gap ends
        /// the series. Each value such as 51=11,17 adds one EventInfo per column, here (51, 11) and
        /// (51, 17). A number that fails to parse abandons the rest of that marker but keeps pairs
        /// already added, and the loop moves on.
        /// </summary>
        private void ReadEventsInfo(string text, Plugin pl)
        {
            List<Plugin.EventInfo> events = new List<Plugin.EventInfo>();
            // The list is registered before it is filled, so the parameter exists even when no
            // markers are found.
            pl.Parameters.Add("EVENTS", events);

            int i = 0;
            while (true)
            {
                string eventsTxt = GetTraceParam(text, "EVENTS" + i.ToString());
                if (eventsTxt == null)
                    break;

                // Разделение строки типа 51=11,17  на eventClassId и колонки
                int ind = eventsTxt.IndexOf('=');
                // Requires at least one character before the '='; a value without '=' or starting
                // with it is skipped.
                if (ind > 0)
                {
                    try
                    {
                        int eventClassId = int.Parse(eventsTxt.Substring(0, ind));

                        // получение информации о входящих колонках из строки типа 51=11,17
                        // 11, 17 - ид-ры колонок
                        eventsTxt = eventsTxt.Substring(ind + 1);
                        while (eventsTxt.Length > 0)
                        {
                            ind = eventsTxt.IndexOf(',');
                            int columnId;
                            // A trailing comma leaves an empty remainder and ends the loop; an
                            // empty segment, as in 11,,17, has its comma at index 0, so the else
                            // branch parses ",17" and throws.
                            if (ind > 0)
                            {
                                columnId = int.Parse(eventsTxt.Substring(0, ind));
                                eventsTxt = eventsTxt.Substring(ind + 1);
                            }
                            else
                            {
                                columnId = int.Parse(eventsTxt);
                                eventsTxt = string.Empty;
                            }

                            events.Add(new Plugin.EventInfo(eventClassId, columnId));
                        }
                    }
                    catch
                    {
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Walks FILTERS0, FILTERS1 and so on like the events. After the '=', text up to the first
        /// comma becomes the second FilterInfo argument and everything after it the third, so
        /// 51=1,LIKE,WINWORD.EXE yields (51, "1", "LIKE,WINWORD.EXE"). Entries are keyed by the
        /// number before the '=', so a later marker with the same number replaces an earlier one; a
        /// value with no comma adds nothing.
        /// </summary>
        private void ReadFiltersInfo(string text, Plugin pl)
        {
            Dictionary<int, Plugin.FilterInfo> filters = new Dictionary<int, Plugin.FilterInfo>();
            pl.Parameters.Add("FILTERS", filters);

            int i = 0;
            while (true)
            {
                string filtersTxt = GetTraceParam(text, "FILTERS" + i.ToString());
                if (filtersTxt == null)
                    break;

                // Разделение строки типа 51=1,LIKE,WINWORD.EXE  на eventClassId и колонки
                int ind = filtersTxt.IndexOf('=');
                if (ind > 0)
                {
                    try
                    {
                        int eventClassId = int.Parse(filtersTxt.Substring(0, ind));

                        // получение информации о входящих колонках из строки типа 51=1,LIKE,WINWORD.EXE 
                        // 1 - ид-р колонки
                        // LIKE - оператор сравнения
                        // WINWORD.EXE - состояние фильтра
                        filtersTxt = filtersTxt.Substring(ind + 1);
                        if (filtersTxt.Length > 0)
                        {
                            ind = filtersTxt.IndexOf(',');
                            // Index 0 is accepted here, so an empty second part, as in 51=,X,
                            // still adds an entry.
                            if (ind >= 0)
                            {
                                string opr = filtersTxt.Substring(0, ind);
                                filtersTxt = filtersTxt.Substring(ind + 1);
                                string value = filtersTxt;

                                filters[eventClassId] = new Plugin.FilterInfo(eventClassId, opr, value);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                i++;
            }
        }

        /// <summary>
        /// Only names with the default prefix and a numeric suffix count, e.g. "Trace7" raises the
        /// counter to 7; a lower number leaves it as it is.
        /// </summary>
        private void CheckMaxTraceNumber(string fileName)
        {
            // Only the last path segment is compared, e.g. C:\t\Trace3 is checked as Trace3.
            fileName = Path.GetFileName(fileName);
            if (fileName.StartsWith(DEFAULT_TRACE_NAME) && fileName.Length > DEFAULT_TRACE_NAME.Length)
            {
                int num;
                if (int.TryParse(fileName.Substring(DEFAULT_TRACE_NAME.Length), out num) && num > maxTraceNumber)
                {
                    maxTraceNumber = num;
                }
            }
        }

        /// <summary>
        /// Finds the first [param]=[ and returns the text up to the next ], or null when either is
        /// missing. The closing bracket in the search pattern keeps EVENTS1 from matching EVENTS10.
        /// </summary>
        private string GetTraceParam(string procText, string param)
        {
            int ind = procText.IndexOf("[" + param + "]=[");
            if (ind < 0)
                return null;

            // Skips the name plus its four bracket and equals characters, e.g. in [HOUR]=[5] the
            // start moves 8 characters to 5; a value containing ] is cut short there.
            procText = procText.Substring(ind + param.Length + 4);
            ind = procText.IndexOf("]");
            if (ind < 0)
                return null;

            return procText.Substring(0, ind);
        }

        /// <summary>
        /// Shared by every factory instance and only ever raised, by CheckMaxTraceNumber; starting
        /// at 0 makes the first suggestion Trace1.
        /// </summary>
        private static int maxTraceNumber = 0;
        /// <summary>
        /// Public and writable, so changing it changes both the names CheckMaxTraceNumber counts
        /// and the names GetDefaultTraceName proposes.
        /// </summary>
        public static string DEFAULT_TRACE_NAME = "Trace";
        /// <summary>
        /// Appends the counter plus one, e.g. 7 gives Trace8; a counter of -1 yields the bare
        /// prefix.
        /// </summary>
        public static string GetDefaultTraceName()
        {
            string nextIndex = string.Empty;

            if (maxTraceNumber != -1)
                nextIndex = (maxTraceNumber + 1).ToString();
            return DEFAULT_TRACE_NAME + nextIndex;
        }

        #endregion
    }
}
