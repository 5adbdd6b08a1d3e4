/*
 * Describes one page of log results: the paging fields of PaginatedResponse plus a list of
 * LogEntry rows. Each row holds its timestamp both as a DateTime and as a string, along with its
 * estab, user, type, message, request and query fields.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class FetchLogsResponse: PaginatedResponse
    {
        public List<LogEntry> Logs { get; set; }
    }

    public class LogEntry
    {
        public string RowKey { get; set; }
        public System.DateTime DateTime { get; set; }
        public string DateTimeString { get; set; }
        public string Estab { get; set; }
        public string User { get; set; }
        public string Type { get; set; }
        public string Id { get; set; }
        public string Message { get; set; }
        public string Request { get; set; }
        public string Query { get; set; }
    }
}
