/*
 * A request model holding one string, estab, and nothing else.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class CancelInviteRequestModel
    {
        public string estab { get; set; }
    }
}
