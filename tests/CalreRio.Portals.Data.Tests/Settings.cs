using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>
    /// Points the test host at this assembly's .config (Mono's test host does not read it by
    /// itself) and lets a test change an appSetting as a web.config edit would.
    /// </summary>
    public static class Settings
    {
        static Settings()
        {
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CalreRio.Portals.Data.Tests.dll.config");
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", config);
        }

        public static void Load() { }

        /// <summary>Sets an appSetting; null removes it.</summary>
        public static void Set(string key, string value)
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            PropertyInfo readOnly = typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
            readOnly.SetValue(settings, false);
            if (value == null) settings.Remove(key); else settings[key] = value;
        }
    }
}
