using System;
using System.IO;

namespace GarsaNor.Services
{
    public static class Logger
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Appends the time, the context and the exception to error.log in the app's folder. A
        /// failure to write is swallowed, so logging never breaks its caller.
        /// </summary>
        public static void LogError(Exception ex, string context)
        {
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(ConfigManager.AppDataFolder);
                    File.AppendAllText(Path.Combine(ConfigManager.AppDataFolder, "error.log"),
                        $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {context}: {ex}{Environment.NewLine}");
                }
            }
            catch { }
        }
    }
}
