/*
 * Request body carrying a batch of log entries.
 */
using System.Collections.Generic;
using Jalvarex.ApiSharedPcl.Entities;

namespace Jalvarex.ApiSharedPcl.Requests
{
    public class SetLogRequest
    {
        public List<LogEntry> LogEntries { get; set; }
    }
}
