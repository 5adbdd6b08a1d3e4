/*
 * Reports usage per Estab and RP, broken down into areas. Each area holds Total, Today and
 * ThisMonth counts as longs, plus a History list of month and count pairs.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class UsageResponse
    {
        public List<UsageEntry> Usage { get; set; }
    }

    public class UsageEntry
    {
        public string Estab { get; set; }
        public string RP { get; set; }
        public List<UsageArea> Areas { get; set; }
    }

    public class UsageArea
    {
        public string Area { get; set; }
        public long Total { get; set; }
        public long Today { get; set; }
        public long ThisMonth { get; set; }
        public List<UsageHistory> History { get; set; }
    }

    public class UsageHistory
    {
        public string month { get; set; }
        public long count { get; set; }
    }
}
