using System;
using System.IO;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>
    /// Gives stubs/BusinessCentral a test's own records (its data folder under STUBS_RUN, read
    /// before the demo data) and switches the library to SaaS mode for the test's duration.
    /// </summary>
    public class Bc : IDisposable
    {
        public Bc()
        {
            Settings.Load();
            Settings.Set("IsSaaS", "true");
        }

        public void Dispose() => Settings.Set("IsSaaS", null);

        /// <summary>Writes the data file of a procedure: its records under a root element.</summary>
        public static void Records(string procedure, string xml)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("STUBS_RUN") ?? "/tmp/calrerio-stubs", "bc-data");
            File.WriteAllText(Path.Combine(folder, procedure + ".xml"), xml);
        }
    }
}
