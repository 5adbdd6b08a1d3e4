/*
 * Holds a SnapshotDate and SnapshotRP, the previous, requested and next ChangedRows values and a
 * NextUrl, all kept as strings.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class ChangedRows
    {
        public string SnapshotDate { get; set; }
        public string SnapshotRP { get; set; }
        public string PreviousChangedRows { get; set; }
        public string RequestedChangedRows { get; set; }
        public string NextChangedRows { get; set; }
        public string NextUrl { get; set; }
    }
}
