/*
 * Describes a queued Action for an Estab and RP, with extra Properties held as string key-value
 * pairs.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
  public class XodQueueEntry
  {
    public string Action { get; set; }
    public string Estab { get; set; }
    public string RP { get; set; }
    public Dictionary<string, string> Properties { get; set; }
  }
}
