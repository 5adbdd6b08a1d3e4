/*
 * Groups the identifiers for one Estab and RelyingParty into separate student, staff, contact and
 * other id lists, with an IsOptIn flag and an MIS string.
 */
using System;
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class GDPRIDs
    {
        public Boolean IsOptIn { get; set; }
        public string Estab { get; set; }
        public string RelyingParty { get; set; }
        public string MIS { get; set; }
        public List<string> StudentIds { get; set; }
        public List<string> StaffIds { get; set; }
        public List<string> ContactIds { get; set; }
        public List<string> OtherIds { get; set; }
    }
}
