/*
 * Names a queue together with its Estab and a SAS string, plus CanPush and CanPop flags.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
  public class XodQueueToken
  {
    public string QueueName { get; set; }
    public string Estab { get; set; }
    public string SAS { get; set; }
    public bool CanPush { get; set; }
    public bool CanPop { get; set; }
  }
}
