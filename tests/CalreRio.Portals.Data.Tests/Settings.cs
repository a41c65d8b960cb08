using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web.Configuration;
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
            // Outside a web host Mono's System.Web, once started (the SOAP proxies start it), swaps
            // ConfigurationManager's configuration system for one that reads no application
            // file; start it here and put the application's configuration back.
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            _ = ConfigurationManager.AppSettings;
            object own = system.GetValue(null);
            _ = System.Web.Services.Configuration.WebServicesSection.Current;
            system.SetValue(null, own);
        }

        public static void Load() { }

        /// <summary>Sets an appSetting; null removes it.</summary>
        public static void Set(string key, string value)
        {
            // Mono builds AppSettings anew from the loaded configuration at each read.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var configuration = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(system);
            var settings = configuration.AppSettings.Settings;
            settings.Remove(key);
            if (value != null) settings.Add(key, value);
        }
    }
}
