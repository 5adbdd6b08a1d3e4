/*
 * Describes a web hook for one Estab, RP and database name through its Method and Url strings.
 */
using Newtonsoft.Json;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class WebHookRequest
    {
        public string Estab { get; set; }
        public string RP { get; set; }
        public string DatabaseName { get; set; }
        public string Method { get; set; }
        public string Url { get; set; }
    }
}
