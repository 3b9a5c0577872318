namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    /// <summary>
    /// Converts a selected trace column into it's enum value.
    /// </summary>
    public enum TraceColumn
    {
        /// <summary>
        /// Use this when you can not map the choosen column
        /// to a schema column.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The name of the client application that created the connection to SQL Server. This column is populated with the values passed by the application rather than the displayed name of the program
        /// </summary>
        ApplicationName,

        /// <summary>
        /// The name of the client workstation, can be an IP, mac, or computer name
        /// </summary>
        ClientHostName,

        /// <summary>
        /// The ID of the client process, as assigned to the process by the client
        /// </summary>
        ClientProcessID,

        /// <summary>
        /// ID of the network connection.
        /// </summary>
        ConnectionID,

        /// <summary>
        /// CPU Time in milliseconds that is used by an event.
        /// </summary>
        CpuTime,

        /// <summary>
        /// The date and time when the event occurs, in the local time of the server on which SQL Server is running
        /// </summary>
        CurrentTime,

        /// <summary>
        /// The name of the database in which the user statement is running(or the user wants to be in)
        /// </summary>
        DatabaseName,

        /// <summary>
        /// The amount of elapsed time (in milliseconds) taken by the event. You can filter on durations of one millisecond or greater.
        /// </summary>
        Duration,

        /// <summary>
        /// The time that the event ended. This is not populated for starting event classes, such as SQL:BatchStarting.
        /// </summary>
        EndTime,

        /// <summary>
        /// Error number (non 0 for errors).
        /// </summary>
        Error,

        /// <summary>
        /// Type of event captured
        /// </summary>
        EventClass,

        /// <summary>
        /// A subtype of EventClass
        /// </summary>
        EventSubclass,

        /// <summary>
        /// Integer presentation of the data returned by many trace events; its meaning depends on the event.
        /// </summary>
        IntegerData,

        /// <summary>
        /// The job ID of the SQL Server Agent job that triggered the event. This column is populated if there is a SQL Server Agent job scheduled for the event. This data column is not populated by replication jobs.
        /// </summary>
        JobID,

        /// <summary>
        /// ntuser@domain
        /// </summary>
        NTCanonicalUserName,

        /// <summary>
        /// Windows domain name of the client who initiated the connection
        /// </summary>
        NTDomainName,

        /// <summary>
        /// User name of the user who initiated the connection
        /// </summary>
        NTUserName,

        /// <summary>
        /// The identifier of the object that is referenced by the event. This could be the object ID of a procedure, table, view, or whatever database object is referenced by the event.
        /// </summary>
        ObjectID,

        /// <summary>
        /// The name of the object that is referenced by the event
        /// </summary>
        ObjectName,

        /// <summary>
        /// path to object
        /// </summary>
        ObjectPath,

        /// <summary>
        /// Reference to the object
        /// </summary>
        ObjectReference,

        /// <summary>
        /// Object type (table, queue, proc, etc)
        /// </summary>
        ObjectType,

        /// <summary>
        /// How far the progress bar has moved
        /// </summary>
        ProgressTotal,

        /// <summary>
        /// Parameters of the request
        /// </summary>
        RequestParameters,

        /// <summary>
        /// Stored procedures and parameters for calling the stored procedures from client API
        /// </summary>
        RequestProperties,

        /// <summary>
        /// The name of the instance of SQL Server being traced.
        /// </summary>
        ServerName,

        /// <summary>
        /// The Session ID (SPID) of the session where the event was captured.
        /// </summary>
        SessionID,

        /// <summary>
        /// This value may be present in the trace, but is not used.
        /// </summary>
        SessionType,

        /// <summary>
        /// If the event was an exception, this value is the severity level
        /// </summary>
        Severity,

        /// <summary>
        /// The server process ID that is assigned by SQL Server to the process associated with the client.
        /// </summary>
        Spid,

        /// <summary>
        /// The time that the event started.
        /// </summary>
        StartTime,

        /// <summary>
        /// 1 success 0 otherwise
        /// </summary>
        Success,

        /// <summary>
        /// TSQL statement, sproc param, message text, etc.
        /// </summary>
        TextData,

        /// <summary>
        /// The ID of the transaction in which the event occurs. This column is also populated for non-transactional events.
        /// </summary>
        TransactionID,
    }
}
