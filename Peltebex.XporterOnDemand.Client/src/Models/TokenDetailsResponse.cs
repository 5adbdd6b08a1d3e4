/*
 * Describes a token through its Estab, Name and RelyingParty, its expiry time and the list of
 * scopes it carries.
 */
using System;
using System.Collections.Generic;
using Peltebex.XporterOnDemand.Client.Models;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class TokenDetailsResponse: ApiResponseBase
    {
        public string Estab { get; set; }
        public DateTime Expires { get; set; }
        public string Name { get; set; }
        public string RelyingParty { get; set; }
        public List<string> Scopes { get; set; }
    }
}
