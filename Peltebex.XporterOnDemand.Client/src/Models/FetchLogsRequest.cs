/*
 * Adds a TrackingId filter to the paging fields of PaginatedRequest.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class FetchLogsRequest: PaginatedRequest
    {
        public string TrackingId { get; set; }
    }
}
