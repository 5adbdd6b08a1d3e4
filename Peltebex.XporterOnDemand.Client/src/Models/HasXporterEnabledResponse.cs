/*
 * Holds an enabled flag, the firstInstalled value as a string and an availableInstallations count.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class HasXporterEnabledResponse
    {
        public bool enabled { get; set; }
        public string firstInstalled { get; set; }
        public int availableInstallations { get; set; }
    }
}
