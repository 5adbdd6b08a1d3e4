/*
 * Returns a named page's settings as a list of Key and Value pairs rather than a dictionary, so
 * order is kept and duplicate keys are possible.
 */
using System.Collections.Generic;

namespace Peltebex.XporterOnDemand.Client.Models
{
    public class PageSettingsResponse : ApiResponseBase
    {
        public string PageName { get; set; }
        public List<PageSetting> Settings { get; set; }
    }

    public class PageSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
