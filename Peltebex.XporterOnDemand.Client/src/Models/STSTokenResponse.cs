/*
 * Returns a token string and its expiry time on top of the response base.
 */
using Peltebex.XporterOnDemand.Client.Models;
using System;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class STSTokenResponse : ApiResponseBase
    {
        public string token { get; set; }
        public DateTime expires { get; set; }
    }
}
