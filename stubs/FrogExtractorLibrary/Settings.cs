// Stand-in for the extractor host's library: a school's settings as the host hands them to a plug-in.
using System;
using System.Collections.Generic;
using System.Net;

namespace FrogExtractorLibrary.Settings
{
    public class School
    {
        /// <summary>
        /// The values the host keeps for the plug-in's custom settings, by key.
        /// </summary>
        public Dictionary<string, string> CustomSettings { get; set; } = new Dictionary<string, string>();

        public string ProxyHost { get; set; } = string.Empty;

        public SchoolSettings Settings { get; } = new SchoolSettings();

        public IWebProxy GetProxy()
        {
            return new WebProxy(ProxyHost);
        }
    }

    public class SchoolSettings
    {
        public BasicSettings Basic { get; } = new BasicSettings();

        public class BasicSettings
        {
            public UsersSettings Users { get; } = new UsersSettings();
        }

        public class UsersSettings
        {
            public StudentsSettings Students { get; } = new StudentsSettings();
        }

        public class StudentsSettings
        {
            /// <summary>
            /// Whether an SEN provision code on the pupil counts as SEN.
            /// </summary>
            public bool SENProvisions { get; set; }
        }
    }

    /// <summary>
    /// A setting the plug-in asks the host to keep for each school, under Key.
    /// </summary>
    public class Custom
    {
        public Custom(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool StoreEncrypted { get; set; }
        public Type DataType { get; set; } = typeof(string);
    }
}
