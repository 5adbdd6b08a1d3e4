/*
 * Lists scopes, each with a name, an optional category and a description, and gives each a
 * readable text form.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class ScopeListResponse: ApiResponseBase
    {
        public List<Scope> Scopes { get; set; }
    }

    public class Scope
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            // Name "a" with Description "b" gives "Scope = a - b", and a non-empty Category "c"
            // appends " (c)".
            return "Scope = " + this.Name + " - " + this.Description + (string.IsNullOrEmpty(this.Category) ? "" : " (" + this.Category + ")");
        }
    }
}
