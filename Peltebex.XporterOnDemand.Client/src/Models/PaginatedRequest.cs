/*
 * Adds paging to a request through a StartingAt string and a Take count.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class PaginatedRequest : ApiRequestBase
    {
        public string StartingAt { get; set; }
        public int Take { get; set; }
    }
}
