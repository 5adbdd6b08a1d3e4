/*
 * Sends a batch of photos, each pairing an XID with a Base64 string.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class PhotoWritebackRequest
    {
        public List<Photo> Photos { get; set; }    
    }

    public class Photo
    {
        public string XID { get; set; }
        public string Base64 { get; set; }        
    }
}
