namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// The outcome of testing the school's endpoint.
    /// </summary>
    public class EmergeEndpointTestResults
    {
        public string estab { get; set; }
        public string Endpoint { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
