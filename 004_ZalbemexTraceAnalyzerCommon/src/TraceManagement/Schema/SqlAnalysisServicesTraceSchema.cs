/*
 * Describes the columns, event classes, event subclasses and event categories of an Analysis
 * Services trace, on top of the inherited SQL Server schema. The constructor loads an embedded XML
 * document and marks every inherited column with the code -999. It then gives real codes to the
 * inherited columns it keeps, appends its own columns, and removes every column still carrying the
 * mark. Event-class and event-subclass numbers are turned into display labels through lookup
 * tables filled by InitializeEventClasses and InitializeEventSubclasses. The XML document stays in
 * a field, and EventColumns and the event-category members read it lazily, each caching its first
 * result in its own field.
 */
using System;
using System.Collections.Generic;
using Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema;
using System.Reflection;
using Zalbemex.TraceAnalyzer.Common.Utility;
using System.Data;

namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// Overrides the SQL Server schema so that the inherited Columns collection, the provider name,
    /// the binary header and the event metadata fit Analysis Services traces. The column list is
    /// edited in code, while the columns each event carries and the category each event belongs to
    /// come only from the embedded XML document.
    /// </summary>
    public class SqlAnalysisServicesTraceSchema : SqlServerTraceSchema
    {
        /// <summary>
        /// Cache mapping an event name to the ordered list of column names the XML declares for it.
        /// It is null until EventColumns is first read; after that the same instance is returned on
        /// every read, so a caller that edits the returned dictionary or its lists changes what
        /// later readers see.
        /// </summary>
        private Dictionary<String, List<String>> _eventColumns;
        /// <summary>
        /// Cache mapping an event name to its category name. RefreshEventCategories fills it once,
        /// and both EventCategories and GetEventCategory read it. Nothing here clears or rebuilds
        /// it, so it reflects the document as it was at the first read.
        /// </summary>
        private Dictionary<String, String> _eventCategories;

        /// <summary>
        /// Holds the parsed trace-events XML for the whole life of the object. The constructor
        /// loads it, but the two caches read it only when first needed, so whatever the document
        /// holds at that moment is what they capture.
        /// </summary>
        private System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();

        /// <summary>
        /// Runs after the base constructor, so Columns already holds the inherited SQL Server
        /// columns and every step here edits that list in place. The order matters: mark all
        /// columns, assign the codes to keep, append new columns, then remove the marked ones.
        /// Appending before the marking loop would mark the new columns too and remove them at the
        /// end.
        /// </summary>
        public SqlAnalysisServicesTraceSchema()
        {
            
            // this.GetType() returns the runtime type, so a subclass compiled into another
            // assembly looks the resource up in that assembly instead of this one. The string must
            // match the manifest resource name exactly, including its namespace prefix. When no
            // resource matches, GetManifestResourceStream returns null and the load below throws,
            // so the constructor fails before any column is touched.
            System.IO.Stream schemaStream = System.Reflection.Assembly.GetAssembly(this.GetType()).GetManifestResourceStream("Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema.AnalysisServicesTraceEvents.xml");
            // Parses the whole stream while the object is being built, so malformed XML makes the
            // constructor throw an XmlException before any column edits take place. Only this one
            // load occurs; the document is never reloaded afterwards.
            _doc.Load(schemaStream);

            #region Columns

            // Marks every inherited column with -999 before anything else. Any column not given a
            // different code later in the constructor keeps this mark and is dropped by the
            // removal loop at the end. As a result, an inherited column survives only if its name
            // is assigned a code below.
            for (int i = 0; i < Columns.Count; i++)
                Columns[i].ColumnCode = -999;

            // EventSubclass is the first column this schema adds. It is built as
            // ColumnKind.Unknown and, like CPUTime, gets no HeaderText, unlike most of the columns
            // below.
            TraceColumnDef<int, int, SqlDbType> EventSubclass = new TraceColumnDef<int, int, SqlDbType>("EventSubclass", ColumnKind.Unknown);
            EventSubclass.SqlTypeName = "[int]";
            EventSubclass.SqlType = System.Data.SqlDbType.Int;
            EventSubclass.TooltipText = "Type of event subclass, providing further information about each event class.";
            EventSubclass.ColumnCode = 1;
            // It is added to Columns after the marking loop has run, so it never carries -999. Its
            // code of 1 keeps it through the removal pass.
            Columns.Add(EventSubclass);            
            
            // Fills the per-event-class subclass tables as soon as the column exists. Because each
            // event class gets its own table, decoding a subclass number needs the event class as
            // well. For example, a subclass value read under QueryBegin is looked up in
            // QueryBeginSubclass, but the same number read under CommandBegin is looked up in
            // CommandBeginSubclass.
            InitializeEventSubclasses(EventSubclass);
            // Each assignment replaces the -999 mark on an inherited column, which keeps that
            // column. Every name used here must already exist in the inherited Columns collection.
            // EventClass and RowNumber are both given 0, and BinaryData is given 2, the same code
            // later given to CurrentTime, so within this schema ColumnCode does not identify a
            // single column.
            Columns["ApplicationName"].ColumnCode = 37;
            Columns["StartTime"].ColumnCode = 3;
            Columns["EndTime"].ColumnCode = 4;
            Columns["DatabaseName"].ColumnCode = 28;
            Columns["ClientProcessID"].ColumnCode = 36;
            Columns["SPID"].ColumnCode = 41;
            Columns["NTDomainName"].ColumnCode = 33;
            Columns["NTUserName"].ColumnCode = 32;
            Columns["EventClass"].ColumnCode = 0;
            Columns["TextData"].ColumnCode = 42;
            Columns["IntegerData"].ColumnCode = 10;
            Columns["Duration"].ColumnCode = 5;
            Columns["ObjectName"].ColumnCode = 13;
            Columns["Error"].ColumnCode = 24;
            Columns["ObjectID"].ColumnCode = 11;
            Columns["ServerName"].ColumnCode = 43;
            Columns["Severity"].ColumnCode = 22;
            Columns["ObjectType"].ColumnCode = 12;
            Columns["RowNumber"].ColumnCode = 0;
            Columns["BinaryData"].ColumnCode = 2;

            // From here on, each column is new to this schema and sets its own code, so none
            // carries the -999 mark and all pass the removal loop. ConnectionID is typed int, its
            // SqlType is Int and its SqlTypeName is [int]. These three are set separately, so
            // changing its type means updating all three.
            TraceColumnDef<int, int, SqlDbType> ConnectionID = new TraceColumnDef<int, int, SqlDbType>("ConnectionID", ColumnKind.Dimention, 70);
            ConnectionID.HeaderText = "Connection ID";
            ConnectionID.SqlTypeName = "[int]";
            ConnectionID.SqlType = System.Data.SqlDbType.Int;
            ConnectionID.TooltipText = "ID of the connection.";
            ConnectionID.ColumnCode = 25;
            Columns.Add(ConnectionID);

            // SessionID is stored as a string with [nvarchar](max), so its SQL column has no
            // length limit. By contrast, SessionType below is capped at 128 characters.
            TraceColumnDef<string, string, SqlDbType> SessionID = new TraceColumnDef<string, string, SqlDbType>("SessionID", ColumnKind.Dimention, 70);
            SessionID.HeaderText = "Session ID";
            SessionID.SqlTypeName = "[nvarchar](max)";
            SessionID.SqlType = System.Data.SqlDbType.NVarChar;
            SessionID.TooltipText = "ID of the session.";
            SessionID.ColumnCode = 39;
            Columns.Add(SessionID);
            
            // SessionType receives code 8, which sits between the codes of JobID (7) and
            // ProgressTotal (9) defined further down.
            TraceColumnDef<string, string, SqlDbType> SessionType = new TraceColumnDef<string, string, SqlDbType>("SessionType", ColumnKind.Dimention, 70);
            SessionType.HeaderText = "Session Type";
            SessionType.SqlTypeName = "[nvarchar](128)";
            SessionType.SqlType = System.Data.SqlDbType.NVarChar;
            SessionType.TooltipText = "Type of the session.";
            SessionType.ColumnCode = 8;
            Columns.Add(SessionType);

            // NTCanonicalUserName is a Dimention column, and the only thing that sets a column's
            // kind is the ColumnKind passed to its constructor. Nothing in this file changes a
            // kind after construction.
            TraceColumnDef<string, string, SqlDbType> NTCanonicalUserName = new TraceColumnDef<string, string, SqlDbType>("NTCanonicalUserName", ColumnKind.Dimention);
            NTCanonicalUserName.HeaderText = "NT Canonical User Name";
            NTCanonicalUserName.SqlTypeName = "[nvarchar](128)";
            NTCanonicalUserName.SqlType = System.Data.SqlDbType.NVarChar;
            NTCanonicalUserName.TooltipText = "Windows canonical user name.";
            NTCanonicalUserName.ColumnCode = 40;
            Columns.Add(NTCanonicalUserName);

            // CurrentTime uses DateTime for both generic arguments, with SqlDbType.DateTime and
            // [datetime]. Its code 2 is the same value assigned to BinaryData above.
            TraceColumnDef<DateTime, DateTime, SqlDbType> CurrentTime = new TraceColumnDef<DateTime, DateTime, SqlDbType>("CurrentTime", ColumnKind.Unknown, 150);
            CurrentTime.HeaderText = "Current Time";
            CurrentTime.SqlTypeName = "[datetime]";
            CurrentTime.SqlType = System.Data.SqlDbType.DateTime;
            CurrentTime.TooltipText = "Current time.";
            CurrentTime.ColumnCode = 2;
            Columns.Add(CurrentTime);

            // RequestParameters and RequestProperties both store unbounded [nvarchar](max) text
            // with the consecutive codes 44 and 45. Both are ColumnKind.Unknown, like
            // EventSubclass, CurrentTime, ObjectPath and ObjectReference.
            TraceColumnDef<string, string, SqlDbType> RequestParameters = new TraceColumnDef<string, string, SqlDbType>("RequestParameters", ColumnKind.Unknown);
            RequestParameters.HeaderText = "Request Parameters";
            RequestParameters.SqlTypeName = "[nvarchar](max)";
            RequestParameters.SqlType = System.Data.SqlDbType.NVarChar;
            RequestParameters.TooltipText = "Request parameters.";
            RequestParameters.ColumnCode = 44;
            Columns.Add(RequestParameters);

            TraceColumnDef<string, string, SqlDbType> RequestProperties = new TraceColumnDef<string, string, SqlDbType>("RequestProperties", ColumnKind.Unknown);
            RequestProperties.HeaderText = "Request Properties";
            RequestProperties.SqlTypeName = "[nvarchar](max)";
            RequestProperties.SqlType = System.Data.SqlDbType.NVarChar;
            RequestProperties.TooltipText = "Request properties.";
            RequestProperties.ColumnCode = 45;
            Columns.Add(RequestProperties);

            // CPUTime is the only column built here with ColumnKind.Measurement. It is held as
            // long, stored as [bigint] and, like EventSubclass, given no HeaderText.
            TraceColumnDef<long, long, SqlDbType> CPUTime = new TraceColumnDef<long, long, SqlDbType>("CPUTime", ColumnKind.Measurement, 70);
            CPUTime.SqlTypeName = "[bigint]";
            CPUTime.SqlType = System.Data.SqlDbType.BigInt;
            CPUTime.TooltipText = "Amount of CPU time used by the event.";
            CPUTime.ColumnCode = 6;
            Columns.Add(CPUTime);

            // ObjectPath and ObjectReference take codes 14 and 15, directly after the code 13
            // assigned to the inherited ObjectName. Both are unbounded [nvarchar](max) columns
            // whose tooltip is the same text as their header.
            TraceColumnDef<string, string, SqlDbType> ObjectPath = new TraceColumnDef<string, string, SqlDbType>("ObjectPath", ColumnKind.Unknown);
            ObjectPath.HeaderText = "Object Path";
            ObjectPath.SqlTypeName = "[nvarchar](max)";
            ObjectPath.SqlType = System.Data.SqlDbType.NVarChar;
            ObjectPath.TooltipText = "Object Path";
            ObjectPath.ColumnCode = 14;
            Columns.Add(ObjectPath);

            TraceColumnDef<string, string, SqlDbType> ObjectReference = new TraceColumnDef<string, string, SqlDbType>("ObjectReference", ColumnKind.Unknown);
            ObjectReference.HeaderText = "Object Reference";
            ObjectReference.SqlTypeName = "[nvarchar](max)";
            ObjectReference.SqlType = System.Data.SqlDbType.NVarChar;
            ObjectReference.TooltipText = "Object Reference";
            ObjectReference.ColumnCode = 15;
            Columns.Add(ObjectReference);

            // JobID and ProgressTotal are int Dimention columns stored as [int], with codes 7 and
            // 9.
            TraceColumnDef<int, int, SqlDbType> JobID = new TraceColumnDef<int, int, SqlDbType>("JobID", ColumnKind.Dimention, 70);
            JobID.HeaderText = "Job ID";
            JobID.SqlTypeName = "[int]";
            JobID.SqlType = System.Data.SqlDbType.Int;
            JobID.TooltipText = "ID of the job.";
            JobID.ColumnCode = 7;
            Columns.Add(JobID);

            TraceColumnDef<int, int, SqlDbType> ProgressTotal = new TraceColumnDef<int, int, SqlDbType>("ProgressTotal", ColumnKind.Dimention, 70);
            ProgressTotal.HeaderText = "Progress Total";
            ProgressTotal.SqlTypeName = "[int]";
            ProgressTotal.SqlType = System.Data.SqlDbType.Int;
            ProgressTotal.TooltipText = "Progress total.";
            ProgressTotal.ColumnCode = 9;
            Columns.Add(ProgressTotal);

            // Unlike most headers in this file, the HeaderText here is the bare identifier with no
            // space, so any display of headers shows it exactly as written.
            TraceColumnDef<string, string, SqlDbType> ClientHostName = new TraceColumnDef<string, string, SqlDbType>("ClientHostName", ColumnKind.Dimention);
            ClientHostName.HeaderText = "ClientHostName";
            ClientHostName.SqlTypeName = "[nvarchar](128)";
            ClientHostName.SqlType = System.Data.SqlDbType.NVarChar;
            ClientHostName.TooltipText = "Client Host Name";
            ClientHostName.ColumnCode = 35;
            Columns.Add(ClientHostName);

            // The Hidden columns are given -1 rather than -999, so the removal loop keeps them.
            // This one is declared [xml] with SqlDbType.Xml, whereas the two Hidden columns after
            // it use [ntext].
            TraceColumnDef<string, string, SqlDbType> SchemaXmlData = new TraceColumnDef<string, string, SqlDbType>("SchemaXmlData", ColumnKind.Hidden);
            SchemaXmlData.HeaderText = "SchemaXmlData";
            SchemaXmlData.SqlTypeName = "[xml]";
            SchemaXmlData.SqlType = System.Data.SqlDbType.Xml;
            SchemaXmlData.TooltipText = "SchemaXmlData";
            SchemaXmlData.ColumnCode = -1;
            Columns.Add(SchemaXmlData);

            // TextData2 is a Hidden [ntext] column that sits alongside the inherited TextData and
            // has its own header. Nothing in this file writes a value into it.
            TraceColumnDef<string, string, SqlDbType> TextData2 = new TraceColumnDef<string, string, SqlDbType>("TextData2", ColumnKind.Hidden);
            TextData2.HeaderText = "Text Data (processed)";
            TextData2.SqlTypeName = "[ntext]";
            TextData2.SqlType = System.Data.SqlDbType.NText;
            TextData2.TooltipText = "Text Data (processed)";
            TextData2.ColumnCode = -1;
            Columns.Add(TextData2);

            // This column is also Hidden with code -1 and stored as [ntext], so it likewise
            // survives the removal pass.
            TraceColumnDef<string, string, SqlDbType> schemaXMLData_1 = new TraceColumnDef<string, string, SqlDbType>("SchemaXmlData", ColumnKind.Hidden);
            schemaXMLData_1.HeaderText = "Schema XML Data";
            schemaXMLData_1.SqlTypeName = "[ntext]";
            schemaXMLData_1.SqlType = System.Data.SqlDbType.NText;
            schemaXMLData_1.TooltipText = "Schema XML Data";
            schemaXMLData_1.ColumnCode = -1;
            Columns.Add(schemaXMLData_1);

            //RemoveUnsupportedColumns
            int index = 0;
            // Removes marked columns in place. index only advances when nothing is removed,
            // because RemoveAt shifts the next column into the current slot. Trace with codes
            // [-999, -999, 3]: at index 0 the loop removes twice and leaves [3], then index moves
            // to 1 and the loop ends with Count equal to 1. Counting upward with a for loop
            // instead would skip a column after each removal.
            while (index < Columns.Count)
                {
                // Only the exact value -999 triggers removal. The -1 of the Hidden columns and the
                // 0 of EventClass and RowNumber all keep their columns.
                if (Columns[index].ColumnCode == -999)
                    Columns.RemoveAt(index);
                else index++;    
                }

            #endregion

        }

        /// <summary>
        /// Builds a new list on every read, so a caller may change the returned list without
        /// affecting later reads. The six names come in a fixed order, and each one refers to a
        /// column the constructor keeps. EventSubclass is kept because it is added by this schema;
        /// the other five are kept because they are given codes.
        /// </summary>
        public override System.Collections.Generic.List<string> FrequentlyUsedColumns
        {
            get
            {
                List<string> frequentlyUsedColumns = new List<string>();
                frequentlyUsedColumns.Add("RowNumber");
                frequentlyUsedColumns.Add("EventClass");
                frequentlyUsedColumns.Add("EventSubclass");
                frequentlyUsedColumns.Add("TextData");
                frequentlyUsedColumns.Add("SPID");
                frequentlyUsedColumns.Add("ApplicationName");
                return frequentlyUsedColumns;
            }
        }

        /// <summary>
        /// Overrides the base hook that receives the event-class column and fills that column's
        /// LookupList. Each key is a TraceEventClass member cast to int, so lookups against this
        /// list must use int values rather than enum values. Most labels match the member names
        /// exactly; the exceptions are the two trace-start entries and the literal key at the end.
        /// </summary>
        public override void InitializeEventClasses(ITraceColumnDef eventClassColumn)
        {
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.AuditBackupRestore, "AuditBackupRestore");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.AuditLogin, "AuditLogin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.AuditLogout, "AuditLogout");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.AuditobjectPermission, "AuditobjectPermission");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.AuditServerStartsAndStops, "AuditServerStartsAndStops");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.CalculateNonEmptyBegin, "CalculateNonEmptyBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.CalculateNonEmptyCurrent, "CalculateNonEmptyCurrent");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.CalculateNonEmptyEnd, "CalculateNonEmptyEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.CommandBegin, "CommandBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.CommandEnd, "CommandEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.Deadlock, "Deadlock");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.DiscoverBegin, "DiscoverBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.DiscoverEnd, "DiscoverEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.Error, "Error");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ExecuteMdxScriptBegin, "ExecuteMdxScriptBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ExecuteMdxScriptCurrent, "ExecuteMdxScriptCurrent");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ExecuteMdxScriptEnd, "ExecuteMdxScriptEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ExistingConnection, "ExistingConnection");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ExistingSession, "ExistingSession");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.GetDataFromAggregation, "GetDataFromAggregation");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.GetDataFromCache, "GetDataFromCache");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.LockTimeout, "LockTimeout");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.NotAvailable, "NotAvailable");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.Notification, "Notification");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ProgressReportBegin, "ProgressReportBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ProgressReportCurrent, "ProgressReportCurrent");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ProgressReportEnd, "ProgressReportEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ProgressReportError, "ProgressReportError");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QueryBegin, "QueryBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QueryCubeBegin, "QueryCubeBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QueryCubeEnd, "QueryCubeEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QueryDimension, "QueryDimension");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QueryEnd, "QueryEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QuerySubcube, "QuerySubcube");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.QuerySubcubeVerbose, "QuerySubcubeVerbose");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.SerializeResultsBegin, "SerializeResultsBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.SerializeResultsCurrent, "SerializeResultsCurrent");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.SerializeResultsEnd, "SerializeResultsEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ServerStateDiscoverBegin, "ServerStateDiscoverBegin");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ServerStateDiscoverData, "ServerStateDiscoverData");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.ServerStateDiscoverEnd, "ServerStateDiscoverEnd");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.SessionInitialize, "SessionInitialize");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.UserDefined, "UserDefined");
            // TraceStart65528 and TraceStart65534 are two separate keys that share the label
            // "Trace Start", so two distinct event-class numbers display the same text. Going from
            // the label back to a number cannot tell them apart.
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.TraceStart65528, "Trace Start");
            eventClassColumn.LookupList.Add((int)TraceTypes.TraceEventClass.TraceStart65534, "Trace Start");
            // The last key is the literal int 9999 rather than a TraceEventClass member, and its
            // label is "(UNKNOWN)". If an enum member ever took the same value, the list would
            // hold that key twice.
            eventClassColumn.LookupList.Add(9999, "(UNKNOWN)");            

        }

        /// <summary>
        /// For each event class that has subclasses, builds a separate dictionary from subclass
        /// number to label and registers it in column.LookupDictionary under the event class cast
        /// to int. Every class gets a new Dictionary instance, so tables with identical contents,
        /// such as the four progress-report tables, remain independent of one another. Event
        /// classes that are never registered here, including GetDataFromAggregation, have no
        /// subclass table.
        /// </summary>
        private void InitializeEventSubclasses(ITraceColumnDef column)
        {
            // sc and ec are reused by every block. Each block reassigns both before use, which is
            // what keeps one class's entries out of another class's table.
            Dictionary<object, object> sc;
            TraceTypes.TraceEventClass ec;
                        
            
            //  *** Instance: Start, Stop, Pause, Continue                    
            ec = TraceTypes.TraceEventClass.AuditServerStartsAndStops;
            // Subclass keys are int values boxed as object. Dictionary<object, object> compares
            // keys with Equals, so a lookup using a boxed enum or long never matches a boxed int
            // key, even when the numbers are equal; callers must cast to int as this code does.
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            // Dictionary.Add throws ArgumentException on a repeated key. That means within one
            // event class no two subclass members may share a numeric value; if they did, the
            // schema constructor would throw.
            sc.Add((int)TraceTypes.InstanceSubclass.InstanceShutdown, "Instance Shutdown");
            sc.Add((int)TraceTypes.InstanceSubclass.InstanceStarted, "Instance Started");
            sc.Add((int)TraceTypes.InstanceSubclass.InstancePaused, "Instance Paused");
            sc.Add((int)TraceTypes.InstanceSubclass.InstanceContinued, "Instance Continued");

            //  *** Backup Restore Sync
            ec = TraceTypes.TraceEventClass.AuditBackupRestore;
            // Backup, Restore and Syncronize also appear in ProgressReportBeginSubclass, and
            // Backup and Restore in CommandBeginSubclass. Each table reads its own enum, so the
            // same label can stand for a different number in each table.
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.BackupRestoreSubClass.Backup, "Backup");
            sc.Add((int)TraceTypes.BackupRestoreSubClass.Restore, "Restore");
            sc.Add((int)TraceTypes.BackupRestoreSubClass.Syncronize, "Syncronize");

            //  *** ProgressReportBegin
            ec = TraceTypes.TraceEventClass.ProgressReportBegin;
            // ProgressReportBegin, End, Current and Error each get an identical list drawn from
            // ProgressReportBeginSubclass. A new progress subclass has to be added to all four
            // blocks before every progress event can show its label.
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Process, "Process");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Merge, "Merge");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Delete, "Delete");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DeleteOldAggregations, "DeleteOldAggregations");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rebuild, "Rebuild");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Commit, "Commit");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rollback, "Rollback");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateIndexes, "CreateIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateTable, "CreateTable");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.InsertInto, "InsertInto");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Transaction, "Transaction");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Initialize, "Initialize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Diskretize, "Diskretize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Query, "Query");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateView, "CreateView");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteData, "WriteData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadData, "ReadData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupData, "GroupData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupDataRecord, "GroupDataRecord");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndex, "BuildIndex");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Aggregate, "Aggregate");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDecode, "BuildDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteDecode, "WriteDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDMDecode, "BuildDMDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteSQL, "ExecuteSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteModifiedSQL, "ExecuteModifiedSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Connecting, "Connecting");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildAggsAndIndexes, "BuildAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.MergeAggsOnDisk, "MergeAggsOnDisk");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForRigidAggs, "BuildIndexForRigidAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForFlexibleAggs, "BuildIndexForFlexibleAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteAggsAndIndexes, "WriteAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteSegment, "WriteSegment");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DataMiningProgress, "DataMiningProgress");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadBufferFullReport, "ReadBufferFullReport");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ProactiveCacheConversion, "ProactiveCacheConversion");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Backup, "Backup");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Restore, "Restore");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Syncronize, "Syncronize");
            // This is the only progress entry whose label differs from its member name; every
            // other label here matches its member name exactly.
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildProcessingSchedule, "Build Processing Schedule");

            // ProgressReportEnd reuses the Begin enum, so an End event decodes a subclass number
            // the same way its matching Begin event does.
            ec = TraceTypes.TraceEventClass.ProgressReportEnd;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Process, "Process");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Merge, "Merge");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Delete, "Delete");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DeleteOldAggregations, "DeleteOldAggregations");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rebuild, "Rebuild");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Commit, "Commit");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rollback, "Rollback");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateIndexes, "CreateIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateTable, "CreateTable");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.InsertInto, "InsertInto");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Transaction, "Transaction");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Initialize, "Initialize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Diskretize, "Diskretize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Query, "Query");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateView, "CreateView");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteData, "WriteData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadData, "ReadData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupData, "GroupData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupDataRecord, "GroupDataRecord");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndex, "BuildIndex");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Aggregate, "Aggregate");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDecode, "BuildDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteDecode, "WriteDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDMDecode, "BuildDMDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteSQL, "ExecuteSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteModifiedSQL, "ExecuteModifiedSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Connecting, "Connecting");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildAggsAndIndexes, "BuildAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.MergeAggsOnDisk, "MergeAggsOnDisk");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForRigidAggs, "BuildIndexForRigidAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForFlexibleAggs, "BuildIndexForFlexibleAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteAggsAndIndexes, "WriteAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteSegment, "WriteSegment");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DataMiningProgress, "DataMiningProgress");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadBufferFullReport, "ReadBufferFullReport");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ProactiveCacheConversion, "ProactiveCacheConversion");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Backup, "Backup");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Restore, "Restore");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Syncronize, "Syncronize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildProcessingSchedule, "Build Processing Schedule");

            // ProgressReportCurrent repeats the same entries, in the same order, as the Begin and
            // End tables.
            ec = TraceTypes.TraceEventClass.ProgressReportCurrent;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Process, "Process");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Merge, "Merge");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Delete, "Delete");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DeleteOldAggregations, "DeleteOldAggregations");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rebuild, "Rebuild");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Commit, "Commit");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rollback, "Rollback");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateIndexes, "CreateIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateTable, "CreateTable");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.InsertInto, "InsertInto");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Transaction, "Transaction");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Initialize, "Initialize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Diskretize, "Diskretize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Query, "Query");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateView, "CreateView");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteData, "WriteData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadData, "ReadData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupData, "GroupData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupDataRecord, "GroupDataRecord");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndex, "BuildIndex");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Aggregate, "Aggregate");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDecode, "BuildDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteDecode, "WriteDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDMDecode, "BuildDMDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteSQL, "ExecuteSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteModifiedSQL, "ExecuteModifiedSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Connecting, "Connecting");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildAggsAndIndexes, "BuildAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.MergeAggsOnDisk, "MergeAggsOnDisk");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForRigidAggs, "BuildIndexForRigidAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForFlexibleAggs, "BuildIndexForFlexibleAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteAggsAndIndexes, "WriteAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteSegment, "WriteSegment");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DataMiningProgress, "DataMiningProgress");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadBufferFullReport, "ReadBufferFullReport");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ProactiveCacheConversion, "ProactiveCacheConversion");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Backup, "Backup");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Restore, "Restore");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Syncronize, "Syncronize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildProcessingSchedule, "Build Processing Schedule");

            // ProgressReportError repeats the same list again, so all four progress classes label
            // any given subclass number identically.
            ec = TraceTypes.TraceEventClass.ProgressReportError;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Process, "Process");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Merge, "Merge");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Delete, "Delete");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DeleteOldAggregations, "DeleteOldAggregations");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rebuild, "Rebuild");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Commit, "Commit");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Rollback, "Rollback");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateIndexes, "CreateIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateTable, "CreateTable");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.InsertInto, "InsertInto");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Transaction, "Transaction");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Initialize, "Initialize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Diskretize, "Diskretize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Query, "Query");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.CreateView, "CreateView");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteData, "WriteData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadData, "ReadData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupData, "GroupData");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.GroupDataRecord, "GroupDataRecord");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndex, "BuildIndex");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Aggregate, "Aggregate");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDecode, "BuildDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteDecode, "WriteDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildDMDecode, "BuildDMDecode");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteSQL, "ExecuteSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ExecuteModifiedSQL, "ExecuteModifiedSQL");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Connecting, "Connecting");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildAggsAndIndexes, "BuildAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.MergeAggsOnDisk, "MergeAggsOnDisk");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForRigidAggs, "BuildIndexForRigidAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildIndexForFlexibleAggs, "BuildIndexForFlexibleAggs");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteAggsAndIndexes, "WriteAggsAndIndexes");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.WriteSegment, "WriteSegment");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.DataMiningProgress, "DataMiningProgress");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ReadBufferFullReport, "ReadBufferFullReport");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.ProactiveCacheConversion, "ProactiveCacheConversion");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Backup, "Backup");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Restore, "Restore");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.Syncronize, "Syncronize");
            sc.Add((int)TraceTypes.ProgressReportBeginSubclass.BuildProcessingSchedule, "Build Processing Schedule");

            // QueryBegin and QueryEnd both map three query kinds taken from QueryBeginSubclass,
            // each labelled with its member name.
            ec = TraceTypes.TraceEventClass.QueryBegin;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.QueryBeginSubclass.MDXQuery, "MDXQuery");
            sc.Add((int)TraceTypes.QueryBeginSubclass.DMXQuery, "DMXQuery");
            sc.Add((int)TraceTypes.QueryBeginSubclass.SQLQuery, "SQLQuery");

            ec = TraceTypes.TraceEventClass.QueryEnd;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.QueryBeginSubclass.MDXQuery, "MDXQuery");
            sc.Add((int)TraceTypes.QueryBeginSubclass.DMXQuery, "DMXQuery");
            sc.Add((int)TraceTypes.QueryBeginSubclass.SQLQuery, "SQLQuery");

            // CommandBegin and CommandEnd each map the same 21 CommandBeginSubclass members. These
            // tables use the label "Synchronize", while the backup and progress tables use
            // "Syncronize", so a search on one spelling misses the other.
            ec = TraceTypes.TraceEventClass.CommandBegin;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.CommandBeginSubclass.Create, "Create");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Alter, "Alter");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Delete, "Delete");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Process, "Process");
            sc.Add((int)TraceTypes.CommandBeginSubclass.DesignAggregations, "DesignAggregations");
            sc.Add((int)TraceTypes.CommandBeginSubclass.WBInsert, "WBInsert");
            sc.Add((int)TraceTypes.CommandBeginSubclass.WBUpdate, "WBUpdate");
            sc.Add((int)TraceTypes.CommandBeginSubclass.WBDelete, "WBDelete");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Backup, "Backup");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Restore, "Restore");
            sc.Add((int)TraceTypes.CommandBeginSubclass.MergePartitions, "MergePartitions");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Subscribe, "Subscribe");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Batch, "Batch");
            sc.Add((int)TraceTypes.CommandBeginSubclass.BeginTransaction, "BeginTransaction");
            sc.Add((int)TraceTypes.CommandBeginSubclass.CommitTransaction, "CommitTransaction");
            sc.Add((int)TraceTypes.CommandBeginSubclass.RollbackTransaction, "RollbackTransaction");
            sc.Add((int)TraceTypes.CommandBeginSubclass.GetTransactionState, "GetTransactionState");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Cancel, "Cancel");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Synchronize, "Synchronize");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Import80MiningModels, "Import80MiningModels");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Other, "Other");

            // CommandEnd holds the same 21 entries as CommandBegin, but in a separate dictionary,
            // so an edit to one table does not carry over to the other.
            ec = TraceTypes.TraceEventClass.CommandEnd;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.CommandBeginSubclass.Create, "Create");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Alter, "Alter");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Delete, "Delete");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Process, "Process");
            sc.Add((int)TraceTypes.CommandBeginSubclass.DesignAggregations, "DesignAggregations");
            sc.Add((int)TraceTypes.CommandBeginSubclass.WBInsert, "WBInsert");
            sc.Add((int)TraceTypes.CommandBeginSubclass.WBUpdate, "WBUpdate");
            sc.Add((int)TraceTypes.CommandBeginSubclass.WBDelete, "WBDelete");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Backup, "Backup");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Restore, "Restore");
            sc.Add((int)TraceTypes.CommandBeginSubclass.MergePartitions, "MergePartitions");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Subscribe, "Subscribe");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Batch, "Batch");
            sc.Add((int)TraceTypes.CommandBeginSubclass.BeginTransaction, "BeginTransaction");
            sc.Add((int)TraceTypes.CommandBeginSubclass.CommitTransaction, "CommitTransaction");
            sc.Add((int)TraceTypes.CommandBeginSubclass.RollbackTransaction, "RollbackTransaction");
            sc.Add((int)TraceTypes.CommandBeginSubclass.GetTransactionState, "GetTransactionState");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Cancel, "Cancel");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Synchronize, "Synchronize");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Import80MiningModels, "Import80MiningModels");
            sc.Add((int)TraceTypes.CommandBeginSubclass.Other, "Other");

            // The three ServerStateDiscover classes draw their subclass numbers from
            // NotificationSubclass, and each lists the same ten DISCOVER_ entries labelled with
            // their member names.
            ec = TraceTypes.TraceEventClass.ServerStateDiscoverBegin;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_CONNECTIONS, "DISCOVER_CONNECTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_SESSIONS, "DISCOVER_SESSIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_TRANSACTIONS, "DISCOVER_TRANSACTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_DB_CONNECTIONS, "DISCOVER_DB_CONNECTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_JOBS, "DISCOVER_JOBS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_LOCKS, "DISCOVER_LOCKS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_PERFORMANCE_COUNTERS, "DISCOVER_PERFORMANCE_COUNTERS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_MEMORYUSAGE, "DISCOVER_MEMORYUSAGE");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_JOB_PROGRESS, "DISCOVER_JOB_PROGRESS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_MEMORYGRANT, "DISCOVER_MEMORYGRANT");

            // ServerStateDiscoverData holds the same ten entries as ServerStateDiscoverBegin.
            ec = TraceTypes.TraceEventClass.ServerStateDiscoverData;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_CONNECTIONS, "DISCOVER_CONNECTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_SESSIONS, "DISCOVER_SESSIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_TRANSACTIONS, "DISCOVER_TRANSACTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_DB_CONNECTIONS, "DISCOVER_DB_CONNECTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_JOBS, "DISCOVER_JOBS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_LOCKS, "DISCOVER_LOCKS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_PERFORMANCE_COUNTERS, "DISCOVER_PERFORMANCE_COUNTERS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_MEMORYUSAGE, "DISCOVER_MEMORYUSAGE");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_JOB_PROGRESS, "DISCOVER_JOB_PROGRESS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_MEMORYGRANT, "DISCOVER_MEMORYGRANT");

            // ServerStateDiscoverEnd holds the same ten entries once more, in a table of its own.
            ec = TraceTypes.TraceEventClass.ServerStateDiscoverEnd;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_CONNECTIONS, "DISCOVER_CONNECTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_SESSIONS, "DISCOVER_SESSIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_TRANSACTIONS, "DISCOVER_TRANSACTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_DB_CONNECTIONS, "DISCOVER_DB_CONNECTIONS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_JOBS, "DISCOVER_JOBS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_LOCKS, "DISCOVER_LOCKS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_PERFORMANCE_COUNTERS, "DISCOVER_PERFORMANCE_COUNTERS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_MEMORYUSAGE, "DISCOVER_MEMORYUSAGE");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_JOB_PROGRESS, "DISCOVER_JOB_PROGRESS");
            sc.Add((int)TraceTypes.NotificationSubclass.DISCOVER_MEMORYGRANT, "DISCOVER_MEMORYGRANT");

            // DiscoverBegin lists 44 DiscoverBeginSubclass members, and every label equals its
            // member name exactly, so a label can be matched back to its member by name.
            ec = TraceTypes.TraceEventClass.DiscoverBegin;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_CATALOGS, "DBSCHEMA_CATALOGS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_TABLES, "DBSCHEMA_TABLES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_COLUMNS, "DBSCHEMA_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_PROVIDER_TYPES, "DBSCHEMA_PROVIDER_TYPES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_CUBES, "MDSCHEMA_CUBES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_DIMENSIONS, "MDSCHEMA_DIMENSIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_HIERARCHIES, "MDSCHEMA_HIERARCHIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_LEVELS, "MDSCHEMA_LEVELS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_MEASURES, "MDSCHEMA_MEASURES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_PROPERTIES, "MDSCHEMA_PROPERTIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_MEMBERS, "MDSCHEMA_MEMBERS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_FUNCTIONS, "MDSCHEMA_FUNCTIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_ACTIONS, "MDSCHEMA_ACTIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_SETS, "MDSCHEMA_SETS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_INSTANCES, "DISCOVER_INSTANCES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_KPIS, "MDSCHEMA_KPIS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_MEASUREGROUPS, "MDSCHEMA_MEASUREGROUPS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_COMMANDS, "MDSCHEMA_COMMANDS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_SERVICES, "DMSCHEMA_MINING_SERVICES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_SERVICES_PARAMETERS, "DMSCHEMA_MINING_SERVICES_PARAMETERS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_FUNCTIONS, "DMSCHEMA_MINING_FUNCTIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_MODEL_CONTENT, "DMSCHEMA_MINING_MODEL_CONTENT");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_MODEL_XML, "DMSCHEMA_MINING_MODEL_XML");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_MODELS, "DMSCHEMA_MINING_MODELS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_COLUMNS, "DMSCHEMA_MINING_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_DATASOURCES, "DISCOVER_DATASOURCES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_PROPERTIES, "DISCOVER_PROPERTIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_SCHEMA_ROWSETS, "DISCOVER_SCHEMA_ROWSETS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_ENUMERATORS, "DISCOVER_ENUMERATORS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_KEYWORDS, "DISCOVER_KEYWORDS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_LITERALS, "DISCOVER_LITERALS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_XML_METADATA, "DISCOVER_XML_METADATA");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACES, "DISCOVER_TRACES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACE_DEFINITION_PROVIDERINFO, "DISCOVER_TRACE_DEFINITION_PROVIDERINFO");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACE_COLUMNS, "DISCOVER_TRACE_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACE_EVENT_CATEGORIES, "DISCOVER_TRACE_EVENT_CATEGORIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_STRUCTURES, "DMSCHEMA_MINING_STRUCTURES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_STRUCTURE_COLUMNS, "DMSCHEMA_MINING_STRUCTURE_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_MASTER_KEY, "DISCOVER_MASTER_KEY");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_INPUT_DATASOURCES, "MDSCHEMA_INPUT_DATASOURCES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_LOCATIONS, "DISCOVER_LOCATIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_PARTITION_DIMENSION_STAT, "DISCOVER_PARTITION_DIMENSION_STAT");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_PARTITION_STAT, "DISCOVER_PARTITION_STAT");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_DIMENSION_STAT, "DISCOVER_DIMENSION_STAT");

            // DiscoverEnd repeats the DiscoverBegin list.
            ec = TraceTypes.TraceEventClass.DiscoverEnd;
            // Because DiscoverEnd is a separate dictionary, a new rowset member has to be added
            // here as well as in the DiscoverBegin block before both events can label it.
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_CATALOGS, "DBSCHEMA_CATALOGS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_TABLES, "DBSCHEMA_TABLES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_COLUMNS, "DBSCHEMA_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DBSCHEMA_PROVIDER_TYPES, "DBSCHEMA_PROVIDER_TYPES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_CUBES, "MDSCHEMA_CUBES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_DIMENSIONS, "MDSCHEMA_DIMENSIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_HIERARCHIES, "MDSCHEMA_HIERARCHIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_LEVELS, "MDSCHEMA_LEVELS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_MEASURES, "MDSCHEMA_MEASURES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_PROPERTIES, "MDSCHEMA_PROPERTIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_MEMBERS, "MDSCHEMA_MEMBERS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_FUNCTIONS, "MDSCHEMA_FUNCTIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_ACTIONS, "MDSCHEMA_ACTIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_SETS, "MDSCHEMA_SETS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_INSTANCES, "DISCOVER_INSTANCES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_KPIS, "MDSCHEMA_KPIS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_MEASUREGROUPS, "MDSCHEMA_MEASUREGROUPS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_COMMANDS, "MDSCHEMA_COMMANDS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_SERVICES, "DMSCHEMA_MINING_SERVICES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_SERVICES_PARAMETERS, "DMSCHEMA_MINING_SERVICES_PARAMETERS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_FUNCTIONS, "DMSCHEMA_MINING_FUNCTIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_MODEL_CONTENT, "DMSCHEMA_MINING_MODEL_CONTENT");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_MODEL_XML, "DMSCHEMA_MINING_MODEL_XML");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_MODELS, "DMSCHEMA_MINING_MODELS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_COLUMNS, "DMSCHEMA_MINING_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_DATASOURCES, "DISCOVER_DATASOURCES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_PROPERTIES, "DISCOVER_PROPERTIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_SCHEMA_ROWSETS, "DISCOVER_SCHEMA_ROWSETS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_ENUMERATORS, "DISCOVER_ENUMERATORS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_KEYWORDS, "DISCOVER_KEYWORDS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_LITERALS, "DISCOVER_LITERALS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_XML_METADATA, "DISCOVER_XML_METADATA");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACES, "DISCOVER_TRACES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACE_DEFINITION_PROVIDERINFO, "DISCOVER_TRACE_DEFINITION_PROVIDERINFO");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACE_COLUMNS, "DISCOVER_TRACE_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_TRACE_EVENT_CATEGORIES, "DISCOVER_TRACE_EVENT_CATEGORIES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_STRUCTURES, "DMSCHEMA_MINING_STRUCTURES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DMSCHEMA_MINING_STRUCTURE_COLUMNS, "DMSCHEMA_MINING_STRUCTURE_COLUMNS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_MASTER_KEY, "DISCOVER_MASTER_KEY");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.MDSCHEMA_INPUT_DATASOURCES, "MDSCHEMA_INPUT_DATASOURCES");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_LOCATIONS, "DISCOVER_LOCATIONS");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_PARTITION_DIMENSION_STAT, "DISCOVER_PARTITION_DIMENSION_STAT");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_PARTITION_STAT, "DISCOVER_PARTITION_STAT");
            sc.Add((int)TraceTypes.DiscoverBeginSubclass.DISCOVER_DIMENSION_STAT, "DISCOVER_DIMENSION_STAT");

            // Notification draws its subclass numbers from AuditobjectPermissionSubclass, and many
            // of its 16 labels differ from the member names. For example, MetadataObjectModified
            // is labelled "Object Altered" and LazyProcessingEnd is labelled "Lazy Processing:
            // processing complete", so searching by label and searching by member name give
            // different results.
            ec = TraceTypes.TraceEventClass.Notification;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.ProactiveCachingBegin, "Proactive Caching Begin");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.ProactiveCachingEnd, "Proactive Caching End");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.FlightRecorderStarted, "Flight Recorder Started");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.FlightRecorderStopped, "Flight Recorder Stopped");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.ConfigurationPropertiesUpdated, "Configuration Properties Updated");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.SQLTrace, "SQL Trace");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.MetadataObjectCreated, "Object Created");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.MetadataObjectDeleted, "Object Deleted");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.MetadataObjectModified, "Object Altered");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.ProactiveCachingPollingBegin, "Proactive Caching Polling Begin");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.ProactiveCachingPollingEnd, "Proactive Caching Polling End");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.FlightRecorderSnapshotBegin, "Flight Recorder Snapshot Begin");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.FlightRecorderSnapshotEnd, "Flight Recorder Snapshot End");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.ProactiveCachingObjectUpdated, "Proactive Caching: notifiable object updated");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.LazyProcessingBegin, "Lazy Processing: start processing");
            sc.Add((int)TraceTypes.AuditobjectPermissionSubclass.LazyProcessingEnd, "Lazy Processing: processing complete");

            // Within the CalculateNonEmpty group, only the Current class gets a subclass table.
            // CalculateNonEmptyBegin, CalculateNonEmptyEnd and the ExecuteMdxScript classes have
            // none.
            ec = TraceTypes.TraceEventClass.CalculateNonEmptyCurrent;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.CalculateNonEmptyCurrentSubclass.GetData, "Get Data");
            sc.Add((int)TraceTypes.CalculateNonEmptyCurrentSubclass.ProcessCalculatedMembers, "Process Calculated Members");
            sc.Add((int)TraceTypes.CalculateNonEmptyCurrentSubclass.PostOrder, "Post Order");

            // Only SerializeResultsCurrent gets a table among the serialize classes. Its member
            // SerilaizeAxes is shown with the label "Serialize Axes".
            ec = TraceTypes.TraceEventClass.SerializeResultsCurrent;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.SerializeResultsCurrentSubclass.SerilaizeAxes, "Serialize Axes");
            sc.Add((int)TraceTypes.SerializeResultsCurrentSubclass.SerializeCells, "Serialize Cells");
            sc.Add((int)TraceTypes.SerializeResultsCurrentSubclass.SerializeSQLRowset, "Serialize SQL Rowset");
            sc.Add((int)TraceTypes.SerializeResultsCurrentSubclass.SerializeFlattenedRowset, "Serialize Flattened Rowset");

            // QueryDimension maps only the two cache-related members of QueryDimensionSubclass,
            // while QuerySubcube below uses four of that enum's members.
            ec = TraceTypes.TraceEventClass.QueryDimension;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.QueryDimensionSubclass.CacheData, "Cache Data");
            sc.Add((int)TraceTypes.QueryDimensionSubclass.NonCacheData, "Non-cache Data");

            // QuerySubcube combines two enums: its first four keys come from
            // QueryDimensionSubclass and its last two from QuerySubcubeSubclass. All six numeric
            // values must therefore be distinct, or Dictionary.Add throws while the schema is
            // being constructed.
            ec = TraceTypes.TraceEventClass.QuerySubcube;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.QueryDimensionSubclass.CacheData, "Cache Data");
            sc.Add((int)TraceTypes.QueryDimensionSubclass.NonCacheData, "Non-cache Data");
            sc.Add((int)TraceTypes.QueryDimensionSubclass.InternalData, "Internal Data");
            sc.Add((int)TraceTypes.QueryDimensionSubclass.SQLData, "SQL Data");
            sc.Add((int)TraceTypes.QuerySubcubeSubclass.MeasureGroupStructuralChange, "Measure Group Structural Change");
            sc.Add((int)TraceTypes.QuerySubcubeSubclass.MeasureGroupDeletion, "Measure Group Deletion");

            // QuerySubcubeVerbose has the same six labels as QuerySubcube, but all of its keys
            // come from a single enum, QuerySubcubeVerboseSubclass.
            ec = TraceTypes.TraceEventClass.QuerySubcubeVerbose;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.QuerySubcubeVerboseSubclass.CacheData, "Cache Data");
            sc.Add((int)TraceTypes.QuerySubcubeVerboseSubclass.NonCacheData, "Non-cache Data");
            sc.Add((int)TraceTypes.QuerySubcubeVerboseSubclass.InternalData, "Internal Data");
            sc.Add((int)TraceTypes.QuerySubcubeVerboseSubclass.SQLData, "SQL Data");
            sc.Add((int)TraceTypes.QuerySubcubeVerboseSubclass.MeasureGroupStructuralChange, "Measure Group Structural Change");
            sc.Add((int)TraceTypes.QuerySubcubeVerboseSubclass.MeasureGroupDeletion, "Measure Group Deletion");

            // GetDataFromCache is the last table filled; it holds four entries whose labels
            // describe the cache being read.
            ec = TraceTypes.TraceEventClass.GetDataFromCache;
            sc = new Dictionary<object, object>();
            column.LookupDictionary.Add((int)ec, sc);
            sc.Add((int)TraceTypes.GetDataFromCacheSubclass.GetDataFromMeasureGroupCache, "Get data from measure group cache");
            sc.Add((int)TraceTypes.GetDataFromCacheSubclass.GetDataFromFlatCache, "Get data from flat cache");
            sc.Add((int)TraceTypes.GetDataFromCacheSubclass.GetDataFromCalculationCache, "Get data from calculation cache");
            sc.Add((int)TraceTypes.GetDataFromCacheSubclass.GetDataFromPersistedCache, "Get data from persisted cache");
        }

        /// <summary>
        /// Returns fixed text. BinaryDataHeader repeats the same words as a literal instead of
        /// reading this property, so editing one does not change the other.
        /// </summary>
        public override string ProviderName
        {
            get
            {
                return "Microsoft Analysis Services";
            }
        }

        /// <summary>
        /// Builds the header again on every read by concatenating three code points produced by
        /// char.ConvertFromUtf32, the provider text, NUL separators around "RTM", and the literal
        /// "{SERVERNAME}", which is not substituted here. Each of the three values lies below
        /// 0x10000, so each becomes a single char. The total length is 3 + 27 + 1 + 3 + 2 + 12 = 48
        /// chars.
        /// </summary>
        public override string BinaryDataHeader
        {
            get { return char.ConvertFromUtf32(0xFEFF) + char.ConvertFromUtf32(0x290) + char.ConvertFromUtf32(0x09) + "Microsoft Analysis Services" + "\0" + "RTM" + "\0" + "\0" + "{SERVERNAME}"; }
        }

        /// <summary>
        /// Inverts the cached event-to-category map into a category-to-events map, building a new
        /// dictionary on every read. For example, if events A and B belong to X and event C belongs
        /// to Y, the result is {X: [A, B], Y: [C]}. Order inside each list follows the enumeration
        /// order of _eventCategories, which Dictionary does not guarantee.
        /// </summary>
        public override Dictionary<string, List<string>> EventCategories
        {
            get
            {   
                // Makes sure _eventCategories has been built from the XML before the loop
                // enumerates it; skipping this call would leave the field null on the first read.
                RefreshEventCategories();
                Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
                foreach (KeyValuePair<string, string> entry in _eventCategories)
                {
                    string category = entry.Value;
                    List<string> catEvents = null;
                    // TryGetValue creates a category's list the first time that category appears.
                    // A category with no events therefore never shows up, and each event lands in
                    // exactly one list because the source map holds one category per event.
                    if (!result.TryGetValue(category, out catEvents))
                    {
                        catEvents = new List<string>();
                        result.Add(category, catEvents);
                    }
                    catEvents.Add(entry.Key);
                }
                return result;
            }
        }

        /// <summary>
        /// Builds the event-to-columns map on the first read and returns the same cached instance
        /// afterwards. Each child of TraceSchema/TraceEvents supplies a key from its Name text and
        /// a list of the InnerText of each child under its Columns element. For example, an event
        /// named E whose Columns children read P and Q gives E mapped to [P, Q].
        /// </summary>
        public override Dictionary<string, List<string>> EventColumns
        {
            get
            {
                // The null check makes the build run only once; later reads skip straight to
                // returning the cached dictionary.
                if (_eventColumns == null)
                {
                    _eventColumns = new Dictionary<string, List<string>>();
                    // Walks every child of TraceSchema/TraceEvents in document order. Each child
                    // is expected to be an element with Name and Columns children; for any other
                    // node, the as-cast yields null and the following lines throw
                    // NullReferenceException.
                    for (int i = 0; i < _doc["TraceSchema"]["TraceEvents"].ChildNodes.Count; i++)
                    {
                        System.Xml.XmlElement curEventElement = _doc["TraceSchema"]["TraceEvents"].ChildNodes[i] as System.Xml.XmlElement;
                        List<string> cols = new List<string>();
                        
                        for (int j = 0; j < curEventElement["Columns"].ChildNodes.Count; j++)
                        {
                            // Uses the InnerText of each Columns child as a column name and keeps
                            // document order, so the list order matches the XML. The names are not
                            // checked against the Columns collection built by the constructor.
                            string name = curEventElement["Columns"].ChildNodes[j].InnerText;
                            cols.Add(name);
                        }
                        // Dictionary.Add throws ArgumentException when two events share a Name.
                        // Because _eventColumns was assigned before the loop, the field stays
                        // non-null after such a throw, and later reads return only the entries
                        // added up to that point.
                        _eventColumns.Add(curEventElement["Name"].InnerText, cols);
                    }
                }
                return _eventColumns;
            }
        }

        /// <summary>
        /// Returns the category the XML gives for the event, or "Other" when the name is not in the
        /// map. The default string comparer is ordinal and case-sensitive, so a name differing only
        /// in case also falls back to "Other". A null eventName makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public override string GetEventCategory(string eventName)
        {
            // Builds the category cache on the first call, so this method can be used before
            // EventCategories has ever been read.
            RefreshEventCategories();
            string category;
            if (!_eventCategories.TryGetValue(eventName, out category))
                category = "Other";
            return category;

        }

        /// <summary>
        /// Despite its name, fills _eventCategories only on its first call; every later call finds
        /// the field non-null and returns at once. Edits to _doc made after that first call are
        /// therefore never picked up.
        /// </summary>
        private void RefreshEventCategories()
        {
            if (_eventCategories == null)
            {
                _eventCategories = new Dictionary<string, string>();
                for (int i = 0; i < _doc["TraceSchema"]["TraceEvents"].ChildNodes.Count; i++)
                {
                    System.Xml.XmlElement curEventElement = _doc["TraceSchema"]["TraceEvents"].ChildNodes[i] as System.Xml.XmlElement;
                    // Each event element must have Name and Category children. A second event with
                    // the same Name makes Add throw ArgumentException, after which the field stays
                    // non-null and holds only the entries added before the failure.
                    _eventCategories.Add(curEventElement["Name"].InnerText, curEventElement["Category"].InnerText);
                }
            }
        }
    }
}
