namespace Peltebex.XporterOnDemand.Client.Models
{
    /// <summary>
    /// One message read from a queue. The times are kept as the text the queue sent.
    /// </summary>
    public class AzureQueueMessageEntry
    {
        public string MessageId { get; set; }
        public string InsertionTime { get; set; }
        public string ExpirationTime { get; set; }
        public string PopReceipt { get; set; }
        public string TimeNextVisible { get; set; }
        public string MessageText { get; set; }
        public int DequeueCount { get; set; }
    }
}
