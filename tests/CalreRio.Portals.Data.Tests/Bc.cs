using System;
using System.IO;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>
    /// Gives stubs/BusinessCentral a test's own records (its data folder under STUBS_RUN, read
    /// before the demo data) and switches the library to SaaS mode for a test's duration.
    /// </summary>
    public static class Bc
    {
        /// <summary>Writes the data file of a procedure: its records under a root element.</summary>
        public static void Records(string procedure, string xml)
        {
            string folder = Path.Combine(Environment.GetEnvironmentVariable("STUBS_RUN") ?? "/tmp/calrerio-stubs", "bc-data");
            File.WriteAllText(Path.Combine(folder, procedure + ".xml"), xml);
        }

        /// <summary>IsSaaS=true until the result is disposed.</summary>
        public static IDisposable SaaS()
        {
            Settings.Set("IsSaaS", "true");
            return new Scope();
        }

        sealed class Scope : IDisposable
        {
            public void Dispose() => Settings.Set("IsSaaS", null);
        }
    }
}
