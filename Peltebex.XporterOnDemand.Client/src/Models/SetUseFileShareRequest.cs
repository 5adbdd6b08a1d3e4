/*
 * Pairs an estab with a nullable UseFileShare flag, so the flag can be sent unset.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class SetUseFileShareRequest
    {
        public string estab { get; set; }
        public bool? UseFileShare { get; set; }
    }
}
