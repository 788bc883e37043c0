/*
 * Checks that ConfigManager.Save writes the shared static settings as JSON under the local
 * application data folder and raises SettingsChanged exactly once. The file lands in the temporary
 * folder that the test module sets up before any test runs.
 */
using System;
using System.IO;
using System.Text.Json;
using GarsaNor.Services;
using Xunit;

namespace GarsaNor.Tests
{
    public class ConfigManagerTests
    {
        [Fact]
        public void Save_WritesTheSettingsFileAndRaisesSettingsChanged()
        {
            int raised = 0;
            Action onChanged = () => raised++;
            ConfigManager.SettingsChanged += onChanged;
            try
            {
                ConfigManager.Settings.TotalBytesCleanedAllTime = 123456;
                ConfigManager.Settings.IsAutoCleanEnabled = true;
                ConfigManager.Settings.Theme = "Green";
                ConfigManager.Save();
            }
            finally
            {
                // SettingsChanged is static, so the handler is removed in finally; otherwise it
                // would keep counting events from other tests, even if Save throws.
                ConfigManager.SettingsChanged -= onChanged;
            }

            // A count of one also shows that setting the properties above raised nothing by
            // itself.
            Assert.Equal(1, raised);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarsaNor", "settings.json");
            using var saved = JsonDocument.Parse(File.ReadAllText(path));
            Assert.Equal(123456, saved.RootElement.GetProperty("TotalBytesCleanedAllTime").GetInt64());
            Assert.True(saved.RootElement.GetProperty("IsAutoCleanEnabled").GetBoolean());
            Assert.Equal("Green", saved.RootElement.GetProperty("Theme").GetString());
        }
    }
}
