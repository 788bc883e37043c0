using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace GarsaNor.Tests
{
    internal static class TestDataFolder
    {
        /// <summary>
        /// Points the user's local application data (XDG_DATA_HOME here) at a fresh temporary
        /// folder once, before any test touches a service, so settings, history and log land there.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            string folder = Path.Combine(Path.GetTempPath(), "GarsaNor.Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }
    }
}
