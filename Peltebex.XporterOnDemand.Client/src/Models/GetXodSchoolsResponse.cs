/*
 * Sorts schools into three lists by state: authorised, revoked and pending authorisation. Each
 * entry carries an estab and a school name plus the date its state began. Authorised entries also
 * carry the granted scopes as a single string, not a list.
 */
using System;
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class GetXodSchoolsResponse
    {
        public List<XodAuthorisedSchool> Authorised { get; set; }
        public List<XodRevokedSchool> Revoked { get; set; }
        public List<PendingSchool> PendingAuthorisation { get; set; }
    }

    public class PendingSchool
    {
        public string estab { get; set; }
        public string schoolName { get; set; }
        public DateTime dateInvited { get; set; }
    }

    public class XodAuthorisedSchool
    {
        public string estab { get; set; }
        public string schoolName { get; set; }
        public DateTime dateAuthorised { get; set; }
        public string scopesAuthorised { get; set; }
    }

    public class XodRevokedSchool
    {
        public string estab { get; set; }
        public string schoolName { get; set; }
        public DateTime dateRevoked { get; set; }
    }
}
