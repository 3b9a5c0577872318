/*
 * Reaches Analysis Services server objects entirely through reflection, loading one of two named
 * client assemblies on first use and caching them in static fields that the other members check
 * before use. Connection settings become a connection string. That string either opens an
 * AdomdConnection as a test or connects a Server object. The Server object is then passed back in
 * to look up databases and cubes, list schema objects, send XMLA Discover requests and manage
 * server traces. Server traces are wrapped in SchemaObjects.Trace instances, and their events are
 * forwarded through a generated bridge object. String helpers split prefixed object paths such as
 * "cube:Sales.Orders" into their parts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Xml;
using System.Reflection.Emit;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;
using Zalbemex.TraceAnalyzer.Common.TraceManagement;
using Zalbemex.DbTools.Common;
using System.Globalization;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    /// <summary>
    /// All members are static and share the two cached assembly fields. Most entry points call
    /// LoadAssemblies themselves. AttachTraceEvent is the one member that reads the management
    /// assembly field without loading it first.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Cached management assembly. It stays null when neither named version could be loaded,
        /// and every member that needs it then throws ApplicationException.
        /// </summary>
        protected static Assembly _asmAnalysisServices = null;
        /// <summary>
        /// Strong names passed to Assembly.Load; LoadAssemblies tries the 10.0 name before the 9.0
        /// one.
        /// </summary>
        protected static string strAnalysisServicesAssemblyName90 = "Microsoft.AnalysisServices, Version=9.0.242.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
        protected static string strAnalysisServicesAssemblyName100 = "Microsoft.AnalysisServices, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
        /// <summary>
        /// Cached ADOMD client assembly, used only by TestConnection. It is loaded independently of
        /// the management assembly, so one can be present without the other.
        /// </summary>
        protected static Assembly _asmAnalysisServicesAdomdClient = null;
        protected static string strAnalysisServicesAdomdClientAssemblyName90 = "Microsoft.AnalysisServices.AdomdClient, Version=9.0.242.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";
        protected static string strAnalysisServicesAdomdClientAssemblyName100 = "Microsoft.AnalysisServices.AdomdClient, Version=10.0.0.0, Culture=neutral, PublicKeyToken=89845dcd8080cc91";

        /// <summary>
        /// Verify db connection
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static bool TestConnection(RecentConnection connection)
        {
            // Loads both assemblies, but only the client one is required here.
            LoadAssemblies();

            if (_asmAnalysisServicesAdomdClient == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices or Microsoft.AnalysisServices.AdomdClient assembly not found.");
            }
            Type adomdConnectionType = _asmAnalysisServicesAdomdClient.GetType("Microsoft.AnalysisServices.AdomdClient.AdomdConnection");

            object conn=null;

            try
            {
                conn = Activator.CreateInstance(adomdConnectionType);
                // Uses the same connection string rules as CreateServerInstance. For example,
                // server "srv1", database "Sales" and a non-ActiveDirectory mode give "Data
                // Source=srv1;Initial Catalog=Sales;". Only ActiveDirectory mode appends User ID
                // and Password; other modes add no credentials.
                string strConnStr = "Data Source=" + connection.ServerName + ";";
                if (!string.IsNullOrEmpty(connection.DatabaseName))
                {
                    strConnStr += "Initial Catalog=" + connection.DatabaseName + ";";
                }
                if (connection.AuthenticationMode == AuthenticationMode.ActiveDirectory)
                {
                    strConnStr += "User ID=" + connection.UserName + ";";
                    strConnStr += "Password=" + connection.Password;
                }
                adomdConnectionType.GetProperty("ConnectionString").SetValue(conn, strConnStr, new object[] { });
                // Open is where an unreachable server or bad credentials surface. The exception
                // propagates to the caller after the finally block has tried to close the
                // connection, so the method either returns true or throws.
                adomdConnectionType.GetMethod("Open", new Type[] { }).Invoke(conn, new object[] { });

                // Reading ServerVersion is best effort: any failure is ignored, so a successful
                // open still counts as success. The value is stored on the connection through its
                // string indexer.
                try
                {
                    connection["ServerVersion"] = adomdConnectionType.GetProperty("ServerVersion").GetValue(conn, new object[] { });
                }
                catch { }
            }
            finally
            {
                // conn is null only if CreateInstance failed. Close errors are swallowed so they
                // cannot replace an exception already thrown by Open.
                if (conn != null)
                {
                    try
                    {
                        adomdConnectionType.GetMethod("Close", new Type[] { }).Invoke(conn, new object[] { });
                    }
                    catch { }
                }
            }

            return true;
        }
        /// <summary>
        /// Calls a public parameterless Disconnect on any object that has one and does nothing
        /// otherwise, so callers can pass the untyped Server object. A null instance throws
        /// NullReferenceException at GetType.
        /// </summary>
        public static void Disconnect(object instance)
        {
            Type objectType = instance.GetType();
            MethodInfo miDisconnect = objectType.GetMethod("Disconnect", new Type[] { });
            if (miDisconnect != null)
            {
                miDisconnect.Invoke(instance, new object[] { });
            }
        }
        /// <summary>
        /// Create AS server object using reflection
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static object CreateServerInstance(RecentConnection connection)
        {
            LoadAssemblies();

            if( _asmAnalysisServices==null )
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }
            Type serverType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.Server");

            // The Server object is created unconnected. Connect is chosen by its exact (string)
            // signature, so other overloads are never picked.
            object objServer = Activator.CreateInstance(serverType);

            string strConnStr = "Data Source=" + connection.ServerName + ";";

            if (!string.IsNullOrEmpty(connection.DatabaseName))
            {
                strConnStr += "Initial Catalog=" + connection.DatabaseName + ";";
            }
            if (connection.AuthenticationMode == AuthenticationMode.ActiveDirectory)
            {
                strConnStr += "User ID=" + connection.UserName + ";";
                strConnStr += "Password=" + connection.Password;
            }

            // Failures inside Connect reach the caller wrapped in TargetInvocationException, as
            // with every reflected Invoke in this class. The returned object is connected, and the
            // caller must disconnect it, as GetObjectProperties does through Disconnect.
            serverType.GetMethod("Connect", new Type[] { typeof(string) }).Invoke(objServer, new object[] { strConnStr });

            return objServer;
        }
        /// <summary>
        /// Create AS db object using reflection
        /// </summary>
        /// <param name="server"></param>
        /// <param name="dbName"></param>
        /// <returns></returns>
        public static object CreateDatabaseInstance(object server, string dbName)
        {
            // A null server yields null rather than an exception, so lookups can be chained
            // without checks.
            if (server == null) return null;

            Type serverType = server.GetType();
            object objDatabases = serverType.GetProperty("Databases").GetValue(server, new object[] { });

            Type databasesType = objDatabases.GetType();
            int cnt = (int)databasesType.GetProperty("Count").GetValue(objDatabases, new object[] { });

            // Databases exposes Item with both int and string parameters (FillCubes uses the
            // string one). The parameter type must therefore be given, or GetProperty would report
            // the name as ambiguous.
            PropertyInfo pi = databasesType.GetProperty("Item", new Type[] { typeof(int) });

            for (int i = 0; i < cnt; i++)
            {
                object objEach = pi.GetValue(objDatabases, new object[] { i });

                string eachName = (string)objEach.GetType().GetProperty("Name").GetValue(objEach, new object[] { });
                string eachID = (string)objEach.GetType().GetProperty("ID").GetValue(objEach, new object[] { });

                // Each entry is matched case-insensitively on Name and then on ID, and the first
                // entry that matches either one wins. So searching "sales" returns an earlier
                // database whose ID is "Sales" before a later one named "Sales". No match returns
                // null.
                if (string.Compare(eachName, dbName, true) == 0)
                {
                    return objEach;
                }
                else if (string.Compare(eachID, dbName, true) == 0)
                {
                    return objEach;
                }
            }

            return null;
        }
        /// <summary>
        /// Create AS cube object using reflection.
        /// </summary>
        /// <param name="database"></param>
        /// <param name="cubeName"></param>
        /// <returns></returns>
        public static object CreateCubeInstance(object database, string cubeName)
        {
            // Applies the same search as CreateDatabaseInstance to the database's Cubes
            // collection. A null database gives null, and each cube is tested on Name and then ID,
            // case-insensitively, returning the first hit.
            if (database == null) return null;

            Type objectType = database.GetType();
            object objCubes = objectType.GetProperty("Cubes").GetValue(database, new object[] { });

            Type cubesType = objCubes.GetType();
            int cnt = (int)cubesType.GetProperty("Count").GetValue(objCubes, new object[] { });

            PropertyInfo pi = cubesType.GetProperty("Item", new Type[] { typeof(int) });

            for (int i = 0; i < cnt; i++)
            {
                object objEach = pi.GetValue(objCubes, new object[] { i });

                string eachName = (string)objEach.GetType().GetProperty("Name").GetValue(objEach, new object[] { });
                string eachID = (string)objEach.GetType().GetProperty("ID").GetValue(objEach, new object[] { });

                if (string.Compare(eachName, cubeName, true) == 0)
                {
                    return objEach;
                }
                else if (string.Compare(eachID, cubeName, true) == 0)
                {
                    return objEach;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns all the properties associated with the obj.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DataTable GetObjectProperties(object obj)
        {
            // The two-column table is built before the null check, so callers always get the same
            // shape, with zero rows for null.
            DataTable t = new DataTable();
            t.Columns.Add("PropertyName");
            t.Columns.Add("Value");

            if (obj == null) return t;

            Type objType = obj.GetType();

            // GetProperties() returns only public properties, and AddProperty filters them further
            // by type.
            foreach (PropertyInfo pi in objType.GetProperties())
            {
                Tools.AddProperty(pi, obj, t);
            }

            return t;
        }
        /// <summary>
        /// Adds one row only for string, int, long, bool, DateTime and enum properties whose value
        /// is not null; other types, such as collections, are skipped. Values are formatted with
        /// the current culture, so dates and numbers appear in the user's locale format rather than
        /// a fixed one.
        /// </summary>
        private static void AddProperty(PropertyInfo pi, object obj, DataTable table)
        {
            if (pi.PropertyType == typeof(string) ||
                pi.PropertyType == typeof(int) ||
                pi.PropertyType == typeof(DateTime) ||
                pi.PropertyType.IsEnum ||
                pi.PropertyType == typeof(long) ||
                pi.PropertyType == typeof(bool))
            {
                object value = pi.GetValue(obj, new object[] { });
                if (value != null)
                {
                    string strValue = Convert.ToString(value, CultureInfo.CurrentCulture);

                    table.Rows.Add(new object[] { pi.Name, strValue });
                }
            }
        }
        /// <summary>
        /// Returns all the properties associated with the object represented by the string.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="objPath"></param>
        /// <returns></returns>
        public static DataTable GetObjectProperties(RecentConnection conn, string objPath)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            //Lookup object by showing its ancester. i.e. database.cube
            if (objPath.StartsWith("cube:"))
            {
                // The prefix test is case-sensitive and includes the colon. For
                // "cube:Sales.Orders" the database name parses as "Sales" and the cube name as
                // "Orders".
                object objServer = CreateServerInstance(conn);
                try
                {
                    string strDbName = GetDatabaseNameFromObjectName(objPath);
                    string strCubeName = GetCubeNameFromObjectName(objPath);

                    object objDb = CreateDatabaseInstance(objServer, strDbName);
                    if (objDb != null)
                    {
                        object objCube = CreateCubeInstance(objDb, strCubeName);
                        // If the cube is not found, CreateCubeInstance returns null and an empty
                        // table comes back. If the database is not found, control leaves the
                        // branch and reaches the empty table at the end.
                        return Tools.GetObjectProperties(objCube);
                    }
                }
                finally
                {
                    // Disconnect runs on every path out of the try, including the return above and
                    // any exception from the lookups.
                    Disconnect(objServer);
                }
            }
            else if (objPath.StartsWith("database:"))
            {
                object objServer = CreateServerInstance(conn);
                try
                {
                    // For "database:Sales" there is no dot after the prefix, so the whole
                    // remainder "Sales" is used as the database name.
                    string strDbName = GetDatabaseNameFromObjectName(objPath);

                    object objDb= CreateDatabaseInstance(objServer, strDbName);
                    if (objDb != null)
                    {
                        return Tools.GetObjectProperties(objDb);
                    }
                }
                finally
                {
                    Disconnect(objServer);
                }
            }

            // Reached for any other prefix or a missing object; returns the empty two-column table
            // rather than null.
            return Tools.GetObjectProperties(null);
        }

        /// <summary>
        /// Each call attempts only the assemblies whose field is still null, first by the 10.0
        /// strong name and, if that throws, by the 9.0 name. Both failures are swallowed and leave
        /// the field null, so a later call tries again. Callers detect failure by checking the
        /// field afterwards.
        /// </summary>
        public static void LoadAssemblies()
        {
            if (_asmAnalysisServicesAdomdClient == null)
            {
                try 
                {
                    _asmAnalysisServicesAdomdClient = Assembly.Load(strAnalysisServicesAdomdClientAssemblyName100);
                }
                catch
                {
                    try 
                    {
                        _asmAnalysisServicesAdomdClient = Assembly.Load(strAnalysisServicesAdomdClientAssemblyName90);
                    }
                    catch { }
                }
            }
            if (_asmAnalysisServices == null)
            {
                try
                {
                    _asmAnalysisServices = Assembly.Load(strAnalysisServicesAssemblyName100);
                }
                catch
                {
                    try 
                    {
                        _asmAnalysisServices = Assembly.Load(strAnalysisServicesAssemblyName90);
                    }
                    catch {}
                }
            }
        }
        
        /// <summary>
        /// Lists every database as a SchemaObjects.Database holding only its Name and ID, in
        /// collection order; a server with no databases gives an empty list.
        /// </summary>
        internal static List<SchemaObjects.Database> GetDatabases(object server)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            // Databases is read through the loaded assembly's Server type, so server must be an
            // instance of that exact type; an instance of any other type makes GetValue throw.
            Type serverType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.Server");
            object objDatabases = serverType.GetProperty("Databases").GetValue(server, new object[] { });

            List<SchemaObjects.Database> list = new List<SchemaObjects.Database>();

            Type databasesType = objDatabases.GetType();
            int cnt = (int)databasesType.GetProperty("Count").GetValue(objDatabases, new object[] { });

            PropertyInfo pi = databasesType.GetProperty("Item", new Type[] { typeof(int) });

            for (int i = 0; i < cnt; i++)
            {
                object objEach = pi.GetValue(objDatabases, new object[] { i });

                string strName = (string)objEach.GetType().GetProperty("Name").GetValue(objEach, new object[] { });
                string strID = (string)objEach.GetType().GetProperty("ID").GetValue(objEach, new object[] { });

                list.Add(new SchemaObjects.Database(strName, strID));
            }

            return list;
        }
        /// <summary>
        /// Replaces database.Cubes with Name/ID pairs for every cube of the matching server
        /// database, in collection order.
        /// </summary>
        internal static void FillCubes(object server, SchemaObjects.Database database)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            Type serverType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.Server");
            object objDatabases = serverType.GetProperty("Databases").GetValue(server, new object[] { });

            Type databasesType = objDatabases.GetType();

            // The list is cleared before the lookup, so if anything below throws, the caller is
            // left with an empty Cubes list rather than the previous one.
            database.Cubes.Clear();

            PropertyInfo pi1 = databasesType.GetProperty("Item", new Type[] { typeof(string) });
            // The database is found by ID, not name, through the string indexer. database.ID must
            // hold the server-side ID, such as the one GetDatabases recorded.
            object objDatabase = pi1.GetValue(objDatabases, new object[] { database.ID });

            object objCubes = objDatabase.GetType().GetProperty("Cubes").GetValue(objDatabase, new object[] { });


            PropertyInfo pi = objCubes.GetType().GetProperty("Item", new Type[] { typeof(int) });
            int cnt = (int)objCubes.GetType().GetProperty("Count").GetValue(objCubes, new object[] { });

            for (int i = 0; i < cnt; i++)
            {
                object objEach = pi.GetValue(objCubes, new object[] { i });
                
                string strName = (string)objEach.GetType().GetProperty("Name").GetValue(objEach, new object[] { });
                string strID = (string)objEach.GetType().GetProperty("ID").GetValue(objEach, new object[] { });

                database.Cubes.Add(new Cube(strName, strID));
            }
        }

        /// <summary>
        /// Mirrors FillCubes for the Dimensions collection: the list is cleared first, the server
        /// database is found by ID, and one Dimension per entry is added in collection order.
        /// </summary>
        internal static void FillDimensions(object server, SchemaObjects.Database database)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            Type serverType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.Server");
            object objDatabases = serverType.GetProperty("Databases").GetValue(server, new object[] { });

            Type databasesType = objDatabases.GetType();

            database.Dimensions.Clear();

            PropertyInfo pi1 = databasesType.GetProperty("Item", new Type[] { typeof(string) });
            object objDatabase = pi1.GetValue(objDatabases, new object[] { database.ID });

            object objDimensions = objDatabase.GetType().GetProperty("Dimensions").GetValue(objDatabase, new object[] { });


            PropertyInfo pi = objDimensions.GetType().GetProperty("Item", new Type[] { typeof(int) });
            int cnt = (int)objDimensions.GetType().GetProperty("Count").GetValue(objDimensions, new object[] { });

            for (int i = 0; i < cnt; i++)
            {
                object objEach = pi.GetValue(objDimensions, new object[] { i });
                
                string strName = (string)objEach.GetType().GetProperty("Name").GetValue(objEach, new object[] { });
                string strID = (string)objEach.GetType().GetProperty("ID").GetValue(objEach, new object[] { });

                database.Dimensions.Add(new Dimension(strName, strID));
            }
        }

        /// <summary>
        /// Sends a DISCOVER_XML_METADATA request for the given object and returns the response.
        /// </summary>
        /// <param name="server"></param>
        /// <param name="databaseID"></param>
        /// <param name="objectID"></param>
        /// <param name="objType"></param>
        /// <returns></returns>
        internal static XmlReader GetDiscover(object server, string databaseID, string objectID, DiscoverObjectType objType)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            Type serverType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.Server");

            // StartXmlaRequest hands back a writer for the raw request. Exactly one complete
            // envelope has to be written to it before EndXmlaRequest is called to get the response
            // reader.
            MethodInfo startXmlaRequestMI = serverType.GetMethod("StartXmlaRequest");
            XmlWriter xmlWriter = (XmlWriter)startXmlaRequestMI.Invoke(server, new object[] { 1 });

            // SessionID is read from the same server object so the Discover runs in that server's
            // session. Each envelope writer leaves out the Session header when the ID is null.
            if( objType==DiscoverObjectType.Cube)
            {
                WriteSoapEnvelopeWithDiscoverCube(xmlWriter,
                    (string)serverType.GetProperty("SessionID").GetValue(
                    server, new object[] { }), databaseID, objectID);
            }
            else if (objType == DiscoverObjectType.Dimension)
            {
                // For dimensions objectID is the dimension ID.
                WriteSoapEnvelopeWithDiscoverDimension(xmlWriter,
                    (string)serverType.GetProperty("SessionID").GetValue(
                    server, new object[] { }), databaseID, objectID);

            }
            else if(objType==DiscoverObjectType.ServerProperties)
            {
                WriteSoapEnvelopeWithDiscoverServerProperties(xmlWriter,
                    (string)serverType.GetProperty("SessionID").GetValue(
                    server, new object[] { }));
            }
            else
            {
                // Any DiscoverObjectType other than Cube, Dimension or ServerProperties is
                // rejected here.
                throw new ApplicationException("Could not discover object definition from Analysis Services");
            }

            XmlReader xmlReader = (XmlReader)serverType.GetMethod("EndXmlaRequest")
                .Invoke(server, new object[] { });

            // The reader is returned open; nothing in this method reads or closes it.
            return xmlReader;
        }
        /// <summary>
        /// Writes a SOAP Discover request for DISCOVER_XML_METADATA restricted to one cube. The
        /// structure is Envelope, Header with an optional Session, Body, and Discover, which holds
        /// RequestType, Restrictions/RestrictionList with DatabaseID and CubeID, and
        /// Properties/PropertyList with catalog and LocaleIdentifier. Every WriteStartElement has a
        /// matching WriteEndElement, so the writer ends at the depth where it started.
        /// </summary>
        internal static void WriteSoapEnvelopeWithDiscoverCube(
            XmlWriter xmlWriter,
            string sessionId, 
            string databaseID, string cubeID)
        {

            // Envelope makes the SOAP namespace the default. Header and Body, written without a
            // namespace, inherit it, while Discover switches the default to the XMLA namespace for
            // everything beneath it.
            xmlWriter.WriteStartElement("Envelope", 
                "http://schemas.xmlsoap.org/soap/envelope/");

            xmlWriter.WriteStartElement("Header");

            if (sessionId != null)
            {
                xmlWriter.WriteStartElement("Session", 
                    "urn:schemas-microsoft-com:xml-analysis");

                // The soap prefix is bound to the envelope namespace, so mustUnderstand="1" is a
                // standard SOAP attribute. It requires the receiver to process the Session header.
                xmlWriter.WriteAttributeString("soap",
                    "mustUnderstand",
                    "http://schemas.xmlsoap.org/soap/envelope/",
                    "1");

                xmlWriter.WriteAttributeString("SessionId", sessionId);

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Body");
            xmlWriter.WriteStartElement("Discover", 
                "urn:schemas-microsoft-com:xml-analysis");
            xmlWriter.WriteStartElement("RequestType");
            xmlWriter.WriteString("DISCOVER_XML_METADATA");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Restrictions");
            xmlWriter.WriteStartElement("RestrictionList");

            xmlWriter.WriteStartElement("DatabaseID");
            xmlWriter.WriteString(databaseID);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("CubeID");
            xmlWriter.WriteString(cubeID);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Properties");
            xmlWriter.WriteStartElement("PropertyList");

            xmlWriter.WriteElementString("catalog", databaseID);
            // The LCID is written with the invariant culture so the number carries no
            // locale-specific formatting; for example, an LCID of 1033 is written as "1033".
            xmlWriter.WriteElementString("LocaleIdentifier",
                CultureInfo.CurrentCulture.LCID.ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            // These three closes end Discover, Body and Envelope, in that order.
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }
        /// <summary>
        /// Writes the same envelope as the cube version except that the second restriction is
        /// DimensionID instead of CubeID.
        /// </summary>
        internal static void WriteSoapEnvelopeWithDiscoverDimension(
            XmlWriter xmlWriter, 
            string sessionId, string databaseID, string dimensionID)
        {

            xmlWriter.WriteStartElement("Envelope",
                "http://schemas.xmlsoap.org/soap/envelope/");

            xmlWriter.WriteStartElement("Header");

            if (sessionId != null)
            {
                xmlWriter.WriteStartElement("Session", "urn:schemas-microsoft-com:xml-analysis");
                xmlWriter.WriteAttributeString("soap",
                    "mustUnderstand",
                    "http://schemas.xmlsoap.org/soap/envelope/",
                    "1");

                xmlWriter.WriteAttributeString("SessionId", sessionId);

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Body");
            xmlWriter.WriteStartElement("Discover", "urn:schemas-microsoft-com:xml-analysis");
            xmlWriter.WriteStartElement("RequestType");
            xmlWriter.WriteString("DISCOVER_XML_METADATA");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Restrictions");
            xmlWriter.WriteStartElement("RestrictionList");

            xmlWriter.WriteStartElement("DatabaseID");
            xmlWriter.WriteString(databaseID);
            xmlWriter.WriteEndElement();

            // This is the only element that differs from the cube envelope; changes to the shared
            // structure have to be made in both methods.
            xmlWriter.WriteStartElement("DimensionID");
            xmlWriter.WriteString(dimensionID);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Properties");
            xmlWriter.WriteStartElement("PropertyList");

            xmlWriter.WriteElementString("catalog", databaseID);
            xmlWriter.WriteElementString("LocaleIdentifier", 
                CultureInfo.CurrentCulture.LCID.ToString(CultureInfo.InvariantCulture));

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes the same header and request type, but the Restrictions and Properties elements
        /// are empty, so no database or object is named.
        /// </summary>
        internal static void WriteSoapEnvelopeWithDiscoverServerProperties(
            XmlWriter xmlWriter,
            string sessionId)
        {

            xmlWriter.WriteStartElement("Envelope",
                "http://schemas.xmlsoap.org/soap/envelope/");

            xmlWriter.WriteStartElement("Header");

            if (sessionId != null)
            {
                xmlWriter.WriteStartElement("Session", "urn:schemas-microsoft-com:xml-analysis");
                xmlWriter.WriteAttributeString("soap",
                    "mustUnderstand",
                    "http://schemas.xmlsoap.org/soap/envelope/",
                    "1");

                xmlWriter.WriteAttributeString("SessionId", sessionId);

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Body");
            xmlWriter.WriteStartElement("Discover", "urn:schemas-microsoft-com:xml-analysis");
            xmlWriter.WriteStartElement("RequestType");
            xmlWriter.WriteString("DISCOVER_XML_METADATA");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Restrictions");
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("Properties");
            xmlWriter.WriteEndElement();

            // Closes Discover, Body and Envelope.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Uses the creating overload, so a missing trace is added whenever traceName is not empty.
        /// </summary>
        public static object GetServerTraceObject(object server, string traceId, string traceName)
        {
            return GetServerTraceObject(server, traceId, traceName, true);
        }

        /// <summary>
        /// Looks up a trace in server.Traces by ID and can create it when it is missing.
        /// </summary>
        public static object GetServerTraceObject(object server, string traceId, string traceName, bool createIfNotFound)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            PropertyInfo piTraces = server.GetType().GetProperty("Traces");

            object objTraces = piTraces.GetValue(server, new object[] { });

            // if server.Traces[traceId] throws, then it is not found.
            object objTrace = null;
            // Item is found by its string parameter with any return type. Any exception from the
            // lookup, including one for an unknown ID, leaves objTrace null.
            try
            {
                objTrace = objTraces.GetType().GetProperty("Item", null, new Type[] { typeof(string) }).GetValue(objTraces, new object[] { traceId });
            }
            catch { }

            MethodInfo miAdd = null;

            // add it if not found and traceName supplied.
            if (objTrace == null)
            {
                // A trace is created through Traces.Add(name, id) only when createIfNotFound is
                // true and traceName is non-empty. Stop, Pause, Delete and Start pass string.Empty
                // and so never create one. The method returns null when nothing was found or
                // created.
                if (createIfNotFound)
                {
                    if (!string.IsNullOrEmpty(traceName))
                    {
                        miAdd = objTraces.GetType().GetMethod("Add", new Type[] { typeof(string), typeof(string) });
                        objTrace = miAdd.Invoke(objTraces, new object[] { traceName, traceId });
                    }
                }
            }

            return objTrace;
        }
        /// <summary>
        /// Forwards the server trace's OnEvent to the wrapper through a bridge whose type
        /// AssemblyEmitHelper supplies for the loaded TraceEventArgs type. The bridge is
        /// constructed with the wrapper and stored in its Tag, keeping it reachable from the
        /// wrapper. Its OnTraceEvent method becomes a TraceEventHandler added to OnEvent. The
        /// assembly must already be loaded, and trace must be a SchemaObjects.Trace or the cast
        /// throws.
        /// </summary>
        private static void AttachTraceEvent(object traceObject, ITrace trace)
        {
            Type asTraceEventArgsType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.TraceEventArgs");
            Type asTraceEventHandlerType = _asmAnalysisServices.GetType("Microsoft.AnalysisServices.TraceEventHandler");

            Type bridgeType = AssemblyEmitHelper.GetTraceEventBridgeType(asTraceEventArgsType);

            object bridge = Activator.CreateInstance(bridgeType, new object[] { trace });

            ((SchemaObjects.Trace)trace).Tag = bridge;

            traceObject.GetType().GetEvent("OnEvent").AddEventHandler(traceObject,
            Delegate.CreateDelegate(asTraceEventHandlerType, bridge, "OnTraceEvent"));
        }

        /// <summary>
        /// Stop is invoked before Drop, so a running trace is halted and then removed from the
        /// server. An unknown ID does nothing.
        /// </summary>
        public static void StopTrace(object server, string traceId)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            object objTrace = GetServerTraceObject(server, traceId, string.Empty);
            if (objTrace != null)
            {
                objTrace.GetType().GetMethod("Stop").Invoke(objTrace, new object[] { });
                objTrace.GetType().GetMethod("Drop", new Type[] { }).Invoke(objTrace, new object[] { });
            }
        }

        /// <summary>
        /// Only stops the trace, leaving its definition on the server so StartTrace can find it by
        /// ID and start it again. An unknown ID does nothing.
        /// </summary>
        public static void PauseTrace(object server, string traceId)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            object objTrace = GetServerTraceObject(server, traceId, string.Empty);
            if (objTrace != null)
            {
                objTrace.GetType().GetMethod("Stop").Invoke(objTrace, new object[] { });
            }
        }

        /// <summary>
        /// Drops the trace without calling Stop first. An unknown ID does nothing.
        /// </summary>
        public static void DeleteTrace(object server, string traceId)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            object objTrace = GetServerTraceObject(server, traceId, string.Empty);
            if (objTrace != null)
            {
                objTrace.GetType().GetMethod("Drop", new Type[] { }).Invoke(objTrace, new object[] { });
            }
        }
        /// <summary>
        /// Starts an existing trace by ID. Because string.Empty is passed as the name, a missing
        /// trace is not created and the call does nothing.
        /// </summary>
        public static void StartTrace(object server, string traceId)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            object objTrace = GetServerTraceObject(server, traceId, string.Empty);
            if (objTrace != null)
            {
                objTrace.GetType().GetMethod("Start").Invoke(objTrace, new object[] { });
            }
        }

        /// <summary>
        /// Builds a wrapper, with event forwarding attached, for each trace on the server, in
        /// collection order.
        /// </summary>
        internal static List<ITrace> GetTraces(object server)
        {
            LoadAssemblies();

            if (_asmAnalysisServices == null)
            {
                throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
            }

            List<ITrace> list = new List<ITrace>();

            PropertyInfo piTraces = server.GetType().GetProperty("Traces");
            object objTraces = piTraces.GetValue(server, new object[] { });

            int cntTraces = (int)objTraces.GetType().GetProperty("Count").GetValue(objTraces, new object[] { });

            // to find the indexer, this doesn't work, GetProperty("Item[]")
            PropertyInfo piIndexer = objTraces.GetType().GetProperty("Item", null, new Type[] { typeof(int) });

            for (int i = 0; i < cntTraces; i++)
            {
                object objTrace = piIndexer.GetValue(objTraces, new object[] { i });

                // Any exception while building a wrapper drops that trace silently, so the list
                // can be shorter than the Traces count.
                Trace traceWrapper = null;
                try
                {
                    traceWrapper = (Trace)CreateTraceObjectWrapper(objTrace);
                }
                catch { }

                if (traceWrapper != null)
                    list.Add(traceWrapper);
            }
           
            return list;
        }

        /// <summary>
        /// This default overload always attaches the event bridge.
        /// </summary>
        internal static Trace CreateTraceObjectWrapper(object traceObject)
        {
            return Tools.CreateTraceObjectWrapper(traceObject, true);
        }
        
        /// <summary>
        /// Copies ID, Name, IsStarted, LogFileName, StopTime and AutoRestart from a server trace
        /// into a new Trace.
        /// </summary>
        internal static Trace CreateTraceObjectWrapper(object traceObject, bool attachEvent)
        {
            Type traceType = traceObject.GetType();

            // Each value is cast directly, so a missing property or one of another type throws;
            // GetTraces catches that exception and skips the trace.
            string traceId = (string)traceType.GetProperty("ID").GetValue(traceObject, new object[] { });
            string traceName = (string)traceType.GetProperty("Name").GetValue(traceObject, new object[] { });
            bool traceIsStarted = (bool)traceType.GetProperty("IsStarted").GetValue(traceObject, new object[] { });
            string traceLogFileName = (string)traceType.GetProperty("LogFileName").GetValue(traceObject, new object[] { });
            DateTime traceStopTime = (DateTime)traceType.GetProperty("StopTime").GetValue(traceObject, new object[] { });
            bool traceAutoRestart = (bool)traceType.GetProperty("AutoRestart").GetValue(traceObject, new object[] { });

            Trace traceWrapper = new Trace(traceName, traceId); 

            if (!string.IsNullOrEmpty(traceLogFileName))
            {
                // Leading backslashes, question marks and slashes are trimmed, so a path such as
                // \\?\C:\t\x.trc becomes C:\t\x.trc. A null or empty file name leaves LogFileName
                // unset.
                traceWrapper.LogFileName = traceLogFileName.TrimStart(new char[] { '\\', '?', '/' });
            }

            // The state stays Unknown unless IsStarted is true, when it becomes Running; no other
            // state is assigned here.
            traceWrapper.TraceState = Zalbemex.TraceAnalyzer.Common.TraceManagement.TraceState.Unknown;

            if (traceIsStarted)
                traceWrapper.TraceState = Zalbemex.TraceAnalyzer.Common.TraceManagement.TraceState.Running;

            traceWrapper.AutoRestart = traceAutoRestart;
            traceWrapper.StopTime = traceStopTime;

            // With attachEvent false the wrapper is a detached snapshot. AttachTraceEvent then
            // never runs, so this method reads nothing from the cached assemblies.
            if (attachEvent)
            {
                AttachTraceEvent(traceObject, traceWrapper);
            }

            return traceWrapper;
        }

        #region Name Parsing
        /// <summary>
        /// Returns the second dot-separated part after the prefix. The prefix plus one more
        /// character (the colon) are skipped, the first dot after that starts the cube name, and
        /// the next dot or the end of the text ends it. "cube:Sales.Orders" gives "Orders", and
        /// "measuregroup:Sales.Orders.MG" also gives "Orders". With no dot, "cube:Sales" gives
        /// "Sales". Text starting with none of the prefixes is returned unchanged.
        /// </summary>
        public static string GetCubeNameFromObjectName(string data)
        {
            // Prefixes are tested in this order with a case-sensitive StartsWith, and the first
            // match decides.
            string[] list = new string[] { "cube", "measuregroup", "dimension", "attribute", "aggregation", "database", "partition" };
            foreach (string item in list)
            {
                if (data.StartsWith(item))
                {
                    int length = item.Length;
                    int firstDot = data.IndexOf(".", length + 1);
                    if (firstDot > 0)
                    {
                        int secondDot = data.IndexOf(".", firstDot + 1);
                        if (secondDot > 0)
                        {
                            return data.Substring(firstDot + 1, (secondDot - firstDot) - 1);
                        }
                        return data.Substring(firstDot + 1);
                    }
                    return data.Substring(item.Length + 1);
                }
            }
            return data;
        }
        /// <summary>
        /// Uses the same parsing as GetCubeNameFromObjectName, but only for the dimension prefix:
        /// "dimension:Sales.Product" gives "Product". Any other text is returned unchanged.
        /// </summary>
        public static string GetDimensionNameFromObjectName(string data)
        {
            string[] list = new string[] { "dimension" };
            foreach (string item in list)
            {
                if (data.StartsWith(item))
                {
                    int length = item.Length;
                    int firstDot = data.IndexOf(".", length + 1);
                    if (firstDot > 0)
                    {
                        int secondDot = data.IndexOf(".", firstDot + 1);
                        if (secondDot > 0)
                        {
                            return data.Substring(firstDot + 1, (secondDot - firstDot) - 1);
                        }
                        return data.Substring(firstDot + 1);
                    }
                    return data.Substring(item.Length + 1);
                }
            }
            return data;
        }
        /// <summary>
        /// Takes everything after the last dot when the text starts with aggregation:
        /// "aggregation:Sales.Orders.MG.Agg1" gives "Agg1". With no dot, it drops the prefix and
        /// colon, so "aggregation:Agg1" also gives "Agg1".
        /// </summary>
        public static string GetAggregationNameFromObjectName(string data)
        {
            string[] list = new string[] { "aggregation" };
            foreach (string item in list)
            {
                if (data.StartsWith(item))
                {
                    int lastDot = data.LastIndexOf(".");
                    if (lastDot > 0)
                    {
                        return data.Substring(lastDot + 1);
                    }
                    return data.Substring(item.Length + 1);
                }
            }
            return data;
        }

        /// <summary>
        /// Used to get object name w/o the prefix. i.e. database:, cube: etc.)
        /// </summary>
        /// <param name="objectPath"></param>
        /// <returns></returns>
        public static string GetObjectNameFromObjectPath(string objectPath)
        {
            // Splits at the first colon only, so "cube:Sales.Orders" gives "Sales.Orders"; a path
            // with no colon comes back unchanged.
            int idx=objectPath.IndexOf(":");

            if( idx>-1)
            {
                return objectPath.Substring(idx+1);
            }
            else
            {
                return objectPath;
            }
        }
        /// <summary>
        /// Returns the last dot-separated part of the name after the prefix: "cube:Sales.Orders"
        /// gives "Orders" and "database:Sales" gives "Sales".
        /// </summary>
        public static string GetShortObjectName(string objectPath)
        {
                string objectName = GetObjectNameFromObjectPath(objectPath);
                int dotIndex = objectName.LastIndexOf(".");
                if (dotIndex > -1)
                {
                    return objectName.Substring(dotIndex + 1);
                }
                else
                    return objectName;
        }

        /// <summary>
        /// Retrieve & return database name from resource object name
        /// </summary>
        /// <param name="data">Name of resource object</param>
        /// <returns>Returns database name string</returns>
        public static string GetDatabaseNameFromObjectName(string data)
        {
            // Uses the same prefix list and order as GetCubeNameFromObjectName.
            string[] list = new string[] { "cube", "measuregroup", "dimension", "attribute", "aggregation", "database", "partition" };
            foreach (string item in list)
            {
                if (data.StartsWith(item))
                {
                    int length = item.Length;
                    // The database name runs from just after the colon to the first dot. For
                    // "cube:Sales.Orders", length is 4 and firstDot is 10, so Substring(5, 5)
                    // gives "Sales". With no dot the whole remainder is returned, so
                    // "database:Sales" gives "Sales".
                    int firstDot = data.IndexOf(".", length + 1);
                    if (firstDot > 0)
                    {
                        return data.Substring(length + 1, (firstDot - length) - 1);
                    }
                    return data.Substring(item.Length + 1);
                }
            }
            return data;
        }

        /// <summary>
        /// Works like GetAggregationNameFromObjectName for the attribute prefix:
        /// "attribute:Sales.Product.Color" gives "Color".
        /// </summary>
        public static string GetAttributeNameFromObjectName(string data)
        {
            string[] list = new string[] { "attribute" };
            foreach (string item in list)
            {
                if (data.StartsWith(item))
                {
                    int lastDot = data.LastIndexOf(".");
                    if (lastDot > 0)
                    {
                        return data.Substring(lastDot + 1);
                    }
                    return data.Substring(item.Length + 1);
                }
            }
            return data;
        }

        #endregion
        #region Trace enum
        /// <summary>
        /// Finds a field of the loaded TraceEventClass type by case-insensitive name and returns
        /// its boxed value, or null when no public field has that name.
        /// </summary>
        public static object GetTraceEventClassEnum(string eventClassName)
        {
            FieldInfo[] values = TraceEventClassType.GetFields();
            for (int i = 0; i < values.Length; i++)
            {
                if (string.Compare(values[i].Name, eventClassName, true) == 0)
                    return values[i].GetValue(null);
            }
            return null;
        }
        /// <summary>
        /// Loads the assemblies on each access if they are still missing, throws
        /// ApplicationException when the management assembly is unavailable, and otherwise resolves
        /// TraceEventClass from it by name.
        /// </summary>
        public static Type TraceEventClassType
        {
            get
            {
                LoadAssemblies();

                if (_asmAnalysisServices == null)
                {
                    throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
                }

                return _asmAnalysisServices.GetType("Microsoft.AnalysisServices.TraceEventClass");
            }
        }

        /// <summary>
        /// Follows the same loading and failure rule as TraceEventClassType, for the TraceColumn
        /// type.
        /// </summary>
        public static Type TraceColumnType
        {
            get
            {
                LoadAssemblies();

                if (_asmAnalysisServices == null)
                {
                    throw new ApplicationException("Microsoft.AnalysisServices assembly not found.");
                }

                return _asmAnalysisServices.GetType("Microsoft.AnalysisServices.TraceColumn");
            }
        }

        /// <summary>
        /// Does a case-insensitive name lookup over TraceColumn's public fields and returns the
        /// boxed value or null, the same way as GetTraceEventClassEnum.
        /// </summary>
        public static object GetTraceColumnEnum(string traceColumn)
        {
            FieldInfo[] values = Tools.TraceColumnType.GetFields();
            for (int i = 0; i < values.Length; i++)
            {
                if (string.Compare(values[i].Name, traceColumn, true) == 0)
                    return values[i].GetValue(null);
            }
            return null;
        }
        #endregion
    }
}
