/*
 * Extends the response base with the NextPage string that paged responses such as
 * FetchLogsResponse inherit.
 */
using Peltebex.XporterOnDemand.Client.Models;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class PaginatedResponse: ApiResponseBase
    {
        public string NextPage { get; set; }
    }
}
