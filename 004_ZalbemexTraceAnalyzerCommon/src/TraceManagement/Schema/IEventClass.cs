/*
 * Read-only view of an event class: numeric id, name and description.
 */
namespace Zalbemex.TraceAnalyzer.Common.TraceManagement.Schema
{
    public interface IEventClass
    {
        int EventID { get;}
        string EventClassName { get;}
        string Description { get;}

    }
}
