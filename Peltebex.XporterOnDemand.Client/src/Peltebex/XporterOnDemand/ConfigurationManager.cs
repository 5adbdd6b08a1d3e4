/*
 * Static settings access whose source can be swapped. AppSettings reads each name through the
 * GetSetting delegate, which by default reads System.Configuration app settings. The delegate is
 * captured on the first AppSettings access, so assign GetSetting before that.
 */
using System;
using System.Configuration;

namespace Peltebex.XporterOnDemand
{
    public static class ConfigurationManager
    {
        /// <summary>
        /// The delegate is captured once when Lazy first runs. Later changes to GetSetting are
        /// ignored, and a null GetSetting at that point throws.
        /// </summary>
        private static readonly Lazy<SettingProvider<string>> _lazyAppSettings =
            new Lazy<SettingProvider<string>>(() => new SettingProvider<string>(
                GetSetting ?? throw new Exception("Must initialize ConfigurationManager.GetSetting first")));

        public static SettingProvider<string> AppSettings => _lazyAppSettings.Value;


        public class SettingProvider<T>
        {
            private readonly Func<string, T> _getSetting;
            public SettingProvider(Func<string, T> getSetting)
            {
                _getSetting = getSetting ?? throw new ArgumentNullException("getSetting");
            }
            public T this[string name] => _getSetting.Invoke(name);
        }

        public static Func<string, string> GetSetting = name => System.Configuration.ConfigurationManager.AppSettings[name];

        public class ConnectionInfo
        {
            public string ConnectionString { get; set; }
        }

        /// <summary>
        /// Every lookup returns null, whatever the name.
        /// </summary>
        public static SettingProvider<ConnectionInfo> ConnectionStrings { get; } = new SettingProvider<ConnectionInfo>(s => null);
    }
}
