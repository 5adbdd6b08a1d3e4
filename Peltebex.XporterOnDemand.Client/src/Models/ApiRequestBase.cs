namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// The request id and the school it is for.
    /// </summary>
    public class ApiRequestBase
    {
        public string id { get; set; }
        public string estab { get; set; }
    }
}
