/*
 * Holds a single Key and Value string pair.
 */
namespace Peltebex.XporterOnDemand.Client.Models

{
    public class Header
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
