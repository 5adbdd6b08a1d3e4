/*
 * Pairs an estab with a nullable UseSignalR flag, so the flag can be sent unset.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class SetUseSignalrRequest
    {
        public string estab { get; set; }
        public bool? UseSignalR { get; set; }
    }
}
