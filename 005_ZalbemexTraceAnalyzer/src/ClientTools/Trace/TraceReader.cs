using System;
using System.Reflection;
using System.Diagnostics;
using System.Data;
using Microsoft.Win32;
using Zalbemex.TraceAnalyzer.ClientTools;
using Zalbemex.DbTools.Common;

namespace Zalbemex.TraceAnalyzer.ClientTools.Trace
{
	/// <summary>
    /// Integrates with Microsoft.SqlServer.Management.Trace objects and allows 
    /// reading data from dynamic SQL Server trace and from the saved SQL Server 
    /// trace file (trace can be saved from any source using TraceFile object 
    /// as a destination).
    /// </summary>
    public class TraceReader
    {
        // Declared as protected as derived classes should be able 
        // to initialize and access the underlying trace object
        protected object _traceReaderObject = null;

        // Reflection information that is being initialized based on TraceReader source type.
        private MethodInfo _methodGetValue;
        private MethodInfo _methodRead;
        private PropertyInfo _propFieldCount;
        private PropertyInfo _propIsClosed;
        private MethodInfo _methodClose;
        private MethodInfo _methodGetFieldType;
        private MethodInfo _methodGetSchemaTable;
        private MethodInfo _methodGetName;
        private MethodInfo _methodGetOrdinal;

        /// <summary>
        /// Assembly name reference for Microsoft.SqlServer.ConnectionInfo
        /// </summary>
        protected static string strConnectionInfo90 = @"Microsoft.SqlServer.ConnectionInfo, Version=9.0.242.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
       
        /// <summary>
        /// Assembly name reference for Microsoft.SqlServer.Instapi
        /// </summary>
        protected static string strInstapi90 = @"Microsoft.SqlServer.Instapi, Version=9.0.242.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

        /// <summary>
        /// Assembly name reference for Microsoft.SqlServer.ConnectionInfo
        /// </summary>
        protected static string strConnectionInfo100 = @"Microsoft.SqlServer.ConnectionInfo, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

        /// <summary>
        /// Assembly name reference for Microsoft.SqlServer.ConnectionInfoExtended
        /// </summary>
        protected static string strConnectionInfo100Extended = @"Microsoft.SqlServer.ConnectionInfoExtended, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

        /// <summary>
        /// Assembly name reference for Microsoft.SqlServer.Instapi
        /// </summary>
        protected static string strInstapi100 = @"Microsoft.SqlServer.Instapi, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

        /// <summary>
        /// Initializes _connectionObjAssembly and _traceObjectsAssembly
        /// </summary>
        static TraceReader()
        {
            // The 2008 set is tried first; if any of its three loads fails, the whole set is
            // abandoned and the 2005 set is tried instead, so the two static assemblies never mix
            // versions.
            try
            {
                _connectionObjAssembly = Assembly.Load(strConnectionInfo100);
                // In the 2008 layout the trace types live in ConnectionInfoExtended, separate from
                // the connection types.
                _traceObjectsAssembly = Assembly.Load(strConnectionInfo100Extended);
                // Instapi is loaded only so that a missing assembly fails here, inside the try;
                // its Assembly object is not kept.
                Assembly.Load(strInstapi100);
                Zalbemex.TraceAnalyzer.Logging.LogManager.Instance.WriteInformation("TraceReader initialization", "SQL Server 2008 SDK Assemblies found.");
            }
            catch
            {
                // A failure anywhere in the 2008 block lands here, even if ConnectionInfo itself
                // loaded, and the fields are then overwritten by the 2005 attempt.
                Zalbemex.TraceAnalyzer.Logging.LogManager.Instance.WriteInformation("TraceReader initialization", "SQL Server 2008 SDK Assemblies not found.");
                try
                {
                    _connectionObjAssembly = Assembly.Load(strConnectionInfo90);
                    // In the 2005 layout one assembly holds both the connection types and the
                    // trace types, so both fields point to it.
                    _traceObjectsAssembly = _connectionObjAssembly;
                    Assembly.Load(strInstapi90);
                    Zalbemex.TraceAnalyzer.Logging.LogManager.Instance.WriteInformation("TraceReader initialization", "SQL Server 2005 SDK Assemblies found.");
                }
                catch
                {
                    // When both attempts fail, the static assembly fields stay null and the
                    // failure is only logged; the first later GetType call on them throws
                    // NullReferenceException instead.
                    Zalbemex.TraceAnalyzer.Logging.LogManager.Instance.WriteInformation("TraceReader initialization", "SQL Server 2005 SDK Assemblies not found.");
                }
            }
        }

        /// <summary>
        /// Creates reader interface
        /// </summary>
        /// <param name="traceReaderObject">TraceReader object</param>
        public TraceReader(object traceReaderObject)
        {
            // Init is virtual, so a derived override also runs from here, before the derived
            // constructor body.
            Init(traceReaderObject);
        }

        /// <summary>
        /// Creates instance of a TraceReader wrapper class 
        /// (also a default constructor, provided for derived classes)
        /// </summary>
        public TraceReader()
        {
        }

		/// <summary>
		/// Builds a SqlConnectionInfo from the connection through reflection, because the type is
		/// known only after the SDK assembly is loaded. Windows authentication sets
		/// UseIntegratedSecurity to true; user name and password are still copied either way.
		/// </summary>
		public object CreateServerConnectionObject(RecentConnection conn)
		{
			Type type = _connectionObjAssembly.GetType("Microsoft.SqlServer.Management.Common.SqlConnectionInfo");
			object connectionInfo = Activator.CreateInstance(type);
			type.GetProperty("ServerName").SetValue(connectionInfo, conn.ServerName, new object[] { });
			type.GetProperty("UserName").SetValue(connectionInfo, conn.UserName, new object[] { });
			type.GetProperty("Password").SetValue(connectionInfo, conn.Password, new object[] { });
			type.GetProperty("UseIntegratedSecurity").SetValue(connectionInfo, conn.AuthenticationMode == AuthenticationMode.Windows, new object[] { });
			type.GetProperty("DatabaseName").SetValue(connectionInfo, conn.DatabaseName, new object[] { });
			return connectionInfo;
		}

        /// <summary>
        /// Initializes TraceReader
        /// </summary>
        /// <param name="traceReaderObject">TraceReader interface</param>
        public virtual void Init(object traceReaderObject)
        {
            // Init variables that will be used to read data and control the reader always the same way
            // actual object specifics defined by incoming object
            _traceReaderObject = traceReaderObject;
            // Members are looked up by name on the runtime type of the native object. A member
            // that the type lacks leaves its field null, and the wrapper that uses it then throws
            // NullReferenceException.
            Type t = _traceReaderObject.GetType();

            // These lookups are done once per object here, so the wrappers below only invoke the
            // cached members.
            _methodRead = t.GetMethod("Read");
            _methodGetValue = t.GetMethod("GetValue");
            _propFieldCount = t.GetProperty("FieldCount");
            _methodClose = t.GetMethod("Close");
            _propIsClosed = t.GetProperty("IsClosed");
            _methodGetFieldType = t.GetMethod("GetFieldType");
            _methodGetSchemaTable = t.GetMethod("GetSchemaTable");
            _methodGetName = t.GetMethod("GetName");
            _methodGetOrdinal = t.GetMethod("GetOrdinal");
        }

        /// <summary>
        /// Reads next available data row from SQL Server objects that are 
        /// inherited from TraceReader interface (like TraceTable or TraceFile).
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool Read()
        {
            // Reflection wraps any exception from the native reader in TargetInvocationException;
            // the real error is its InnerException. The same applies to every invoke in these
            // classes.
            return (bool)_methodRead.Invoke(_traceReaderObject, new object[] { });
        }

        /// <summary>
        /// Gets value of the field with specified column number
        /// </summary>
        /// <param name="idx">Column index</param>
        /// <returns>Value of the column</returns>
        public object GetValue(int idx)
        {
            // idx is boxed into the argument array; the native reader decides the valid range.
            return _methodGetValue.Invoke(_traceReaderObject, new object[] { idx });
        }

        /// <summary>
        /// Accesses underlying instance object
        /// </summary>
        public object NativeObject
        {
            get 
            { 
                return _traceReaderObject; 
            }
            set 
            { 
                // Assigning NativeObject reruns Init, so the cached member lookups always match
                // the object that was assigned.
                Init (value); 
            }
        }

        /// <summary>
        /// Gets number of available fields in current row
        /// </summary>
        public int FieldCount
        {
            get
            {
                // The property getter is passed an empty index array because FieldCount takes no
                // index.
                return (int)_propFieldCount.GetValue(_traceReaderObject, new object[] { });
            }
        }

        /// <summary>
        /// Translates field name to field index
        /// </summary>
        /// <param name="name">Field name</param>
        /// <returns>Field index</returns>
        public int GetOrdinal(string name)
        {
            // The name lookup and its case rules belong to the native reader.
            return (int)_methodGetOrdinal.Invoke(_traceReaderObject, new object[] { name });
        }

        /// <summary>
        /// Closes data reader
        /// </summary>
        public void Close()
        {
            // Close is forwarded as is; nothing is reset in the wrapper, so the same native object
            // stays referenced.
            _methodClose.Invoke(_traceReaderObject, new object[] { });
        }

        /// <summary>
        /// Gets if datareader is closed
        /// </summary>
        public bool IsClosed
        {
            get 
            {
                return (bool)_propIsClosed.GetValue(_traceReaderObject, new object[] { });
            }
        }

        /// <summary>
        /// Gets schema for the specified data source
        /// </summary>
        /// <returns>Table containing schema information</returns>
        public DataTable GetSchemaTable()
        {
            // The cast requires the native method to return a DataTable or null.
            return (DataTable)_methodGetSchemaTable.Invoke(_traceReaderObject, new object[] { });
        }

        /// <summary>
        /// Translates field index to field name
        /// </summary>
        /// <param name="idx">Field index</param>
        /// <returns>Field name</returns>
        public string GetName(int idx)
        {
            // The cast requires the native method to return a string or null.
            return (string)_methodGetName.Invoke(_traceReaderObject, new object[] { idx });
        }

        /// <summary>
        /// Gets type for the specified column
        /// </summary>
        /// <param name="idx">Column index</param>
        /// <returns>Data columnt element type object (like string, int etc)</returns>
        public Type GetFieldType(int idx)
        {
            // The result is the CLR type that the native reader reports for the column.
            return (Type)_methodGetFieldType.Invoke(_traceReaderObject, new object[] { idx });
        }

        /// <summary>
		/// Assembly that contains Microsoft.SqlServer.Management.Common.SqlConnectionInfo
		/// </summary>
		protected static Assembly _connectionObjAssembly;

		/// <summary>
        /// Assembly that contains Microsoft.SqlServer.Management.Trace.TraceReader
        /// </summary>
        protected static Assembly _traceObjectsAssembly;

    }

    /// <summary>
    /// Used as a base class for the objects that implement both read and write interfaces (TraceFile and TraceTable)
    /// </summary>
    public class TraceReaderWriter : TraceReader
    {
        // Write() method reference
        private MethodInfo _methodWrite;
        
        /// <summary>
        /// Initializes wrapper for TraceReader/Write interface
        /// </summary>
        /// <param name="traceReaderWriter">TraceReader/Write object pointer</param>
        public TraceReaderWriter(object traceReaderWriter)
           : base(traceReaderWriter)
        {
        }

        /// <summary>
        /// Initializes wrapper class for derived classes (derived classes 
        /// allocate NativeObject themselves).
        /// </summary>
        public TraceReaderWriter()
        {
        }

        /// <summary>
        /// Initializes Write interface
        /// </summary>
        /// <param name="traceReaderObject">Write interface pointer</param>
        public override void Init(object traceReaderObject)
        {
            // Initialize read interface
            base.Init(traceReaderObject);
            
            // Initialize write interface
            _methodWrite = traceReaderObject.GetType().GetMethod("Write");
        }

        /// <summary>
        /// Writes next record to output source
        /// </summary>
        /// <returns>True in case of success</returns>
        public bool Write()
        {
            // _methodWrite is set only in Init, so Write needs a native object that was assigned
            // through the constructor or NativeObject.
            return (bool)_methodWrite.Invoke(_traceReaderObject, new object[] { });
        }
    }

    /// <summary>
    /// Provides access to trace file object (contains management object encapsulates TraceFile.* methods)
    /// </summary>
    public class TraceFile : TraceReaderWriter
    {
        /// <summary>
        /// Initializes TraceFile object by creating the underlying 
        /// management TraceFile object.
        /// </summary>
        public TraceFile()
        {
            // Assigning through NativeObject runs the overridden Init, so both the read members
            // and Write are looked up. This throws when the static assembly is null.
            this.NativeObject = Activator.CreateInstance(_traceObjectsAssembly.GetType("Microsoft.SqlServer.Management.Trace.TraceFile"));
        }

        /// <summary>
        /// Initializes the object as a reader
        /// </summary>
        /// <param name="fileName">Trace file name</param>
        public void InitializeAsReader(string fileName)
        {
            // The method is looked up by name; an overloaded InitializeAsReader on the native type
            // would make GetMethod throw AmbiguousMatchException.
            MethodInfo m = _traceReaderObject.GetType().GetMethod("InitializeAsReader");
            m.Invoke(_traceReaderObject, new object[] { fileName } );
        }

        /// <summary>
        /// Initializes TraceFile as a writer, using trace reader as a source 
        /// and specifying destination file name.
        /// </summary>
        /// <param name="traceSource">TraceReader source object</param>
        /// <param name="destinationFileName">Destination file</param>
        public void InitializeAsWriter(TraceReader traceSource, string destinationFileName)
        {
            MethodInfo m = _traceReaderObject.GetType().GetMethod("InitializeAsWriter");
            // The source is passed as its native object, because the management API expects its
            // own reader type, not this wrapper.
            m.Invoke(_traceReaderObject, new object[] { traceSource.NativeObject, destinationFileName });
        }
    }

    /// <summary>
    /// Provides access to trace table objects (TraceTable class).
    /// </summary>
    public class TraceTable : TraceReaderWriter
    {
        /// <summary>
        /// Initializes TraceTable object by creating the underlying 
        /// management TraceTable object.
        /// </summary>
        public TraceTable()
        {
            // Created the same way as TraceFile, from the assembly picked by the static
            // constructor.
            this.NativeObject = Activator.CreateInstance(_traceObjectsAssembly.GetType("Microsoft.SqlServer.Management.Trace.TraceTable"));
        }

        /// <summary>
        /// Initializes the tracetable object as a reader
        /// </summary>
        /// <param name="conn">Connection describing server, database, owner and table</param>
        public void InitializeAsReader(RecentConnection conn)
        {
			// The reader takes the connection object, the table name and the owner name, in that
			// order.
			object connectionInfo = CreateServerConnectionObject(conn);
			MethodInfo m = _traceReaderObject.GetType().GetMethod("InitializeAsReader");
            m.Invoke(_traceReaderObject, new object[] { connectionInfo, conn.TableName, conn.TableOwnerName });
        }

        /// <summary>
        /// Initializes TraceTable as a writer, using trace reader as a source 
        /// and specifying destination database and table name.
        /// </summary>
        /// <param name="traceSource">TraceReader source object</param>
        /// <param name="destinationTable">Connection describing the destination table</param>
        public void InitializeAsWriter(TraceReader traceSource, RecentConnection destinationTable)
        {
			object connectionInfo = CreateServerConnectionObject(destinationTable);
			MethodInfo m = _traceReaderObject.GetType().GetMethod("InitializeAsWriter");
            // The writer receives no owner name; only the table name is passed.
            m.Invoke(_traceReaderObject, new object[] { traceSource.NativeObject, connectionInfo, destinationTable.TableName });
        }
    }
}
