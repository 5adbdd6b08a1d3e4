namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// One API path the service offers, with the scope needed to call it.
    /// </summary>
    public class ApiEndpoint
    {
        public string Path { get; set; }
        public string Description { get; set; }
        public string Scope { get; set; }
    }
}
