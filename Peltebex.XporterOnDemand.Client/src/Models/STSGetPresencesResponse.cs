/*
 * Returns presences as a tree. Each STSPresence can nest child and parent presences of the same
 * type and lists its memberships as id and name pairs. It also carries persontype, role, estab,
 * localid and endpoint strings.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class STSGetPresencesResponse : ApiResponseBase
    {
        public List<STSPresence> presences { get; set; }
    }

    public class STSPresence
    {        
        public string id { get; set; }
        public string name { get; set; }
        public List<STSPresence> children { get; set; }
        public List<STSPresence> parents { get; set; }
        public List<STSMembership> membership { get; set; }
        public string persontype { get; set; }
        public string role { get; set; }
        public string estab { get; set; }
        public string estabName { get; set; }
        public string localid { get; set; }
        public string emergeEndpoint { get; set; }        
    }

    public class STSMembership
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
