/*
 * Wraps a list of GDPRIDs groups in the common response base.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class GDPRIDsResponse : ApiResponseBase
    {
        public List<GDPRIDs> GDPR { get; set; }
    }
}
