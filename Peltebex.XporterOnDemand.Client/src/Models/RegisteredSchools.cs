using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// The schools now invited, each pending its authorisation.
    /// </summary>
    public class RegisteredSchools
    {
        public List<PendingSchool> Schools { get; set; }
    }
}
