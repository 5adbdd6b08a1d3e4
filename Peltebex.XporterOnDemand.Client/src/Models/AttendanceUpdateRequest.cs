namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// One session mark for one student. Date is given as yyyy-MM-dd and Session as AM or PM.
    /// </summary>
    public class AttendanceUpdateRequest
    {
        public string StudentId { get; set; }
        public string Date { get; set; }
        public string Session { get; set; }
        public string Mark { get; set; }
    }
}
