/*
 * Base handler whose virtual OnEvent does nothing until a subclass overrides it.
 */
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    public class TraceEventHandlerBase
    {
        public virtual void OnEvent(Dictionary<string, object> eventValues)
        {
        }
    }
}
