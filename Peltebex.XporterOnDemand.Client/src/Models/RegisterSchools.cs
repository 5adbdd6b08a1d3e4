/*
 * RegisterSchools wraps a list of RegisterSchool entries, each with estab, schoolName and
 * schoolEmail; the list starts null until set.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// The schools a partner invites.
    /// </summary>
    public class RegisterSchools
    {
        public List<RegisterSchool> Schools { get; set; }
    }

    public class RegisterSchool
    {
        public string estab { get; set; }
        public string schoolName { get; set; }
        public string schoolEmail { get; set; }
    }
}
