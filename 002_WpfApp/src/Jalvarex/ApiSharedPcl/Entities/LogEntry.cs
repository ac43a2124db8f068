/*
 * One dated log message with an integer id.
 */
using System;

namespace Jalvarex.ApiSharedPcl.Entities
{
    public class LogEntry
    {
        public int Id { get; set; }
        public DateTimeOffset Date { get; set; }
        public string Message { get; set; }
    }
}
