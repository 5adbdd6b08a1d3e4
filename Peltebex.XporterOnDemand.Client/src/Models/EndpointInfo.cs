namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// The school's endpoint and whether it is reached through SignalR.
    /// </summary>
    public class EndpointInfo
    {
        public string estab { get; set; }
        public string Endpoint { get; set; }
        public bool? UseSignalR { get; set; }
    }
}
