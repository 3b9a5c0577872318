/*
 * Gives names to the integer codes found in Analysis Services trace rows, as nested enums: one for
 * the event class and one for each event class's subclass column. Casting an integer column to one
 * of these types gives it a name. Because each subclass enum is a separate type, the same number
 * means different things under different event classes; for example, 1 is Process in
 * ProgressReportBeginSubclass but InstanceShutdown in InstanceSubclass.
 */
namespace Zalbemex.TraceAnalyzer.Common.Utility
{
    /// <summary>
    /// Analysis Services trace event classes and event subclasses, numbered as the server numbers
    /// them in its traces.
    /// </summary>
    public class TraceTypes
    {
        /// <summary>
        /// The numbers are sparse: 3, 13, 14, 37 and the ranges between the groups have no member.
        /// Casting such a value gives an unnamed value that Enum.IsDefined rejects and whose
        /// ToString is just the number.
        /// </summary>
        public enum TraceEventClass
        {
            /// <summary>
            /// Zero is the default of any field of this type, so an unset value reads as
            /// NotAvailable.
            /// </summary>
            NotAvailable = 0,
            AuditLogin = 1,
            AuditLogout = 2,
            AuditServerStartsAndStops = 4,
            ProgressReportBegin = 5,
            ProgressReportEnd = 6,
            ProgressReportCurrent = 7,
            ProgressReportError = 8,
            QueryBegin = 9,
            QueryEnd = 10,
            QuerySubcube = 11,
            QuerySubcubeVerbose = 12,
            CommandBegin = 15,
            CommandEnd = 16,
            Error = 17,
            AuditobjectPermission = 18,
            AuditBackupRestore = 19,
            ServerStateDiscoverBegin = 33,
            ServerStateDiscoverData = 34,
            ServerStateDiscoverEnd = 35,
            DiscoverBegin = 36,
            /// <summary>
            /// DiscoverEnd is 38, and no member takes 37 between it and DiscoverBegin.
            /// </summary>
            DiscoverEnd = 38,
            Notification = 39,
            UserDefined = 40,
            ExistingConnection = 41,
            ExistingSession = 42,
            SessionInitialize = 43,
            Deadlock = 50,
            LockTimeout = 51,
            GetDataFromAggregation = 60,
            GetDataFromCache = 61,
            QueryCubeBegin = 70,
            QueryCubeEnd = 71,
            CalculateNonEmptyBegin = 72,
            CalculateNonEmptyCurrent = 73,
            CalculateNonEmptyEnd = 74,
            SerializeResultsBegin = 75,
            SerializeResultsCurrent = 76,
            SerializeResultsEnd = 77,
            ExecuteMdxScriptBegin = 78,
            ExecuteMdxScriptCurrent = 79,
            ExecuteMdxScriptEnd = 80,
            QueryDimension = 81,
            /// <summary>
            /// These two members are named after their own numbers and lie far above every other
            /// class.
            /// </summary>
            TraceStart65528 = 65528,
            TraceStart65534 = 65534
        }

        /// <summary>
        /// Numbering starts at 1, so a zero cast to this type has no name.
        /// </summary>
        public enum InstanceSubclass
        {
            InstanceShutdown = 1,
            InstanceStarted = 2,
            InstancePaused = 3,
            InstanceContinued = 4
        }

        /// <summary>
        /// Backup, Restore and Syncronize are 1 to 3 here but 37 to 39 in
        /// ProgressReportBeginSubclass, so converting between the two types needs a mapping by
        /// name, not a cast.
        /// </summary>
        public enum BackupRestoreSubClass
        {
            Backup = 1,
            Restore = 2,
            Syncronize = 3
        }

        /// <summary>
        /// The values run from 1 to 40 without a gap, so Enum.IsDefined holds for exactly those 40
        /// values.
        /// </summary>
        public enum ProgressReportBeginSubclass
        {
            Process = 1,
            Merge = 2,
            Delete = 3,
            DeleteOldAggregations = 4,
            Rebuild = 5,
            Commit = 6,
            Rollback = 7,
            CreateIndexes = 8,
            CreateTable = 9,
            InsertInto = 10,
            Transaction = 11,
            Initialize = 12,
            Diskretize = 13,
            Query = 14,
            CreateView = 15,
            WriteData = 16,
            ReadData = 17,
            GroupData = 18,
            GroupDataRecord = 19,
            BuildIndex = 20,
            Aggregate = 21,
            BuildDecode = 22,
            WriteDecode = 23,
            BuildDMDecode = 24,
            ExecuteSQL = 25,
            ExecuteModifiedSQL = 26,
            Connecting = 27,
            BuildAggsAndIndexes = 28,
            MergeAggsOnDisk = 29,
            BuildIndexForRigidAggs = 30,
            BuildIndexForFlexibleAggs = 31,
            WriteAggsAndIndexes = 32,
            WriteSegment = 33,
            DataMiningProgress = 34,
            ReadBufferFullReport = 35,
            ProactiveCacheConversion = 36,
            Backup = 37,
            Restore = 38,
            Syncronize = 39,
            BuildProcessingSchedule = 40
        }

        /// <summary>
        /// Numbering starts at 0, so a zero subclass, which is also the default of a field of this
        /// type, reads as MDXQuery.
        /// </summary>
        public enum QueryBeginSubclass
        {
            MDXQuery = 0,
            DMXQuery = 1,
            SQLQuery = 2
        }

        /// <summary>
        /// Members 0 to 19 run without a gap, and Other stands apart at 10000, so any value from 20
        /// to 9999 has no name.
        /// </summary>
        public enum CommandBeginSubclass
        {
            Create = 0,
            Alter = 1,
            Delete = 2,
            Process = 3,
            DesignAggregations = 4,
            WBInsert = 5,
            WBUpdate = 6,
            WBDelete = 7,
            Backup = 8,
            Restore = 9,
            MergePartitions = 10,
            Subscribe = 11,
            Batch = 12,
            BeginTransaction = 13,
            CommitTransaction = 14,
            RollbackTransaction = 15,
            GetTransactionState = 16,
            Cancel = 17,
            Synchronize = 18,
            Import80MiningModels = 19,
            Other = 10000
        }

        /// <summary>
        /// Subclasses of the server state discover events.
        /// </summary>
        public enum NotificationSubclass
        {
            /// <summary>
            /// The numbers skip 4, 5 and 9 to 11, so those values stay unnamed when cast to this
            /// type.
            /// </summary>
            DISCOVER_CONNECTIONS = 1,
            DISCOVER_SESSIONS = 2,
            DISCOVER_TRANSACTIONS = 3,
            DISCOVER_DB_CONNECTIONS = 6,
            DISCOVER_JOBS = 7,
            DISCOVER_LOCKS = 8,
            DISCOVER_PERFORMANCE_COUNTERS = 12,
            DISCOVER_MEMORYUSAGE = 13,
            DISCOVER_JOB_PROGRESS = 14,
            DISCOVER_MEMORYGRANT = 15
        }

        public enum DiscoverBeginSubclass
        {
            /// <summary>
            /// The values run from 0 to 43 without a gap, so a zero subclass reads as
            /// DBSCHEMA_CATALOGS.
            /// </summary>
            DBSCHEMA_CATALOGS = 0,
            DBSCHEMA_TABLES = 1,
            DBSCHEMA_COLUMNS = 2,
            DBSCHEMA_PROVIDER_TYPES = 3,
            MDSCHEMA_CUBES = 4,
            MDSCHEMA_DIMENSIONS = 5,
            MDSCHEMA_HIERARCHIES = 6,
            MDSCHEMA_LEVELS = 7,
            MDSCHEMA_MEASURES = 8,
            MDSCHEMA_PROPERTIES = 9,
            MDSCHEMA_MEMBERS = 10,
            MDSCHEMA_FUNCTIONS = 11,
            MDSCHEMA_ACTIONS = 12,
            MDSCHEMA_SETS = 13,
            DISCOVER_INSTANCES = 14,
            MDSCHEMA_KPIS = 15,
            MDSCHEMA_MEASUREGROUPS = 16,
            MDSCHEMA_COMMANDS = 17,
            DMSCHEMA_MINING_SERVICES = 18,
            DMSCHEMA_MINING_SERVICES_PARAMETERS = 19,
            DMSCHEMA_MINING_FUNCTIONS = 20,
            DMSCHEMA_MINING_MODEL_CONTENT = 21,
            DMSCHEMA_MINING_MODEL_XML = 22,
            DMSCHEMA_MINING_MODELS = 23,
            DMSCHEMA_MINING_COLUMNS = 24,
            DISCOVER_DATASOURCES = 25,
            DISCOVER_PROPERTIES = 26,
            DISCOVER_SCHEMA_ROWSETS = 27,
            DISCOVER_ENUMERATORS = 28,
            DISCOVER_KEYWORDS = 29,
            DISCOVER_LITERALS = 30,
            DISCOVER_XML_METADATA = 31,
            DISCOVER_TRACES = 32,
            DISCOVER_TRACE_DEFINITION_PROVIDERINFO = 33,
            DISCOVER_TRACE_COLUMNS = 34,
            DISCOVER_TRACE_EVENT_CATEGORIES = 35,
            DMSCHEMA_MINING_STRUCTURES = 36,
            DMSCHEMA_MINING_STRUCTURE_COLUMNS = 37,
            DISCOVER_MASTER_KEY = 38,
            MDSCHEMA_INPUT_DATASOURCES = 39,
            DISCOVER_LOCATIONS = 40,
            DISCOVER_PARTITION_DIMENSION_STAT = 41,
            DISCOVER_PARTITION_STAT = 42,
            DISCOVER_DIMENSION_STAT = 43
        }

        /// <summary>
        /// Subclasses of the Notification event.
        /// </summary>
        public enum AuditobjectPermissionSubclass
        {
            /// <summary>
            /// The values run from 0 to 15 without a gap.
            /// </summary>
            ProactiveCachingBegin = 0,
            ProactiveCachingEnd = 1,
            FlightRecorderStarted = 2,
            FlightRecorderStopped = 3,
            ConfigurationPropertiesUpdated = 4,
            SQLTrace = 5,
            MetadataObjectCreated = 6,
            MetadataObjectDeleted = 7,
            MetadataObjectModified = 8,
            ProactiveCachingPollingBegin = 9,
            ProactiveCachingPollingEnd = 10,
            FlightRecorderSnapshotBegin = 11,
            FlightRecorderSnapshotEnd = 12,
            ProactiveCachingObjectUpdated = 13,
            LazyProcessingBegin = 14,
            LazyProcessingEnd = 15
        }

        /// <summary>
        /// Only 1 to 3 are named, so a zero here stays unnamed.
        /// </summary>
        public enum CalculateNonEmptyCurrentSubclass
        {
            GetData = 1,
            ProcessCalculatedMembers = 2,
            PostOrder = 3
        }

        public enum SerializeResultsCurrentSubclass
        {
            SerilaizeAxes = 1,
            SerializeCells = 2,
            SerializeSQLRowset = 3,
            SerializeFlattenedRowset = 4
        }

        public enum QueryDimensionSubclass
        {
            /// <summary>
            /// These four numbers and names recur unchanged in QuerySubcubeVerboseSubclass.
            /// </summary>
            CacheData = 1,
            NonCacheData = 2,
            InternalData = 3,
            SQLData = 4
        }

        public enum QuerySubcubeSubclass
        {
            /// <summary>
            /// Numbering starts at 11, not 1, and these two numbers and names also recur in
            /// QuerySubcubeVerboseSubclass.
            /// </summary>
            MeasureGroupStructuralChange = 11,
            MeasureGroupDeletion = 12
        }

        public enum QuerySubcubeVerboseSubclass
        {
            /// <summary>
            /// This enum holds the four QueryDimensionSubclass members and the two
            /// QuerySubcubeSubclass members at the same numbers, so a value of either of those
            /// types converts here by number and keeps its name.
            /// </summary>
            CacheData = 1,
            NonCacheData = 2,
            InternalData = 3,
            SQLData = 4,
            MeasureGroupStructuralChange = 11,
            MeasureGroupDeletion = 12
        }

        public enum GetDataFromCacheSubclass
        {
            /// <summary>
            /// The values run from 1 to 4, so 0 has no name.
            /// </summary>
            GetDataFromMeasureGroupCache = 1,
            GetDataFromFlatCache = 2,
            GetDataFromCalculationCache = 3,
            GetDataFromPersistedCache = 4
        }
    }
}
