namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// The envelope every reply carries. A refused call answers with Message "Error" and the reason
    /// in ExceptionMessage.
    /// </summary>
    public class ApiResponseBase
    {
        public string Message { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
