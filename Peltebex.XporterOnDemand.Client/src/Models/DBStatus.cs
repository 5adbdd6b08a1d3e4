/*
 * Carries one database entry's status fields as strings, and ToString gives a short label for it.
 */
namespace Peltebex.XporterOnDemand.Client.Models
{
    public class DBStatus
	{
		public string Id { get; set; }
		public string Status { get; set; }
		public string Error { get; set; }
		public string LastRequested { get; set; }
		public string Expires { get; set; }
		public string DBQueryString { get; set; }

		public override string ToString()
		{
			// Null parts concatenate as empty text, so Id "db1" with Status null gives "db1 ()".
			return Id + " (" + Status + ")";
		}
	}
}
