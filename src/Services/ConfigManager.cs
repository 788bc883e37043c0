using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;

namespace GarsaNor.Services
{
    /// <summary>
    /// Holds the settings, reads and writes them as JSON in the app's folder, and swaps the
    /// language, theme mode and theme dictionaries of the running application.
    /// </summary>
    public static class ConfigManager
    {
        public static AppSettings Settings { get; private set; } = new AppSettings();

        public static event Action? SettingsChanged;
        public static event Action? LanguageChanged;

        public static List<LanguageItem> AvailableLanguages { get; } = new List<LanguageItem>
        {
            new LanguageItem { Code = "tr-TR", Name = "Türkçe" },
            new LanguageItem { Code = "en-US", Name = "English" }
        };

        /// <summary>
        /// The app's folder under the user's local application data, beside the settings, the
        /// history and the log.
        /// </summary>
        internal static string AppDataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarsaNor");

        private static string SettingsPath => Path.Combine(AppDataFolder, "settings.json");

        /// <summary>
        /// Reads the settings file, falling back to the defaults when it is missing or unreadable,
        /// then applies the saved language, theme mode and theme to the running application.
        /// </summary>
        public static void Load()
        {
            Settings = new AppSettings();
            if (File.Exists(SettingsPath))
            {
                try
                {
                    Settings = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings();
                }
                catch (Exception ex) { Logger.LogError(ex, "ConfigManager.Load"); }
            }

            SwapDictionary("Languages", Settings.Language);
            SwapDictionary("Modes", Settings.ThemeMode);
            SwapDictionary("Themes", Settings.Theme);
        }

        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(AppDataFolder);
                File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Settings, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception ex) { Logger.LogError(ex, "ConfigManager.Save"); }
            SettingsChanged?.Invoke();
        }

        /// <summary>
        /// The Apply methods swap the dictionary, store the choice and save it at once, so a
        /// process started right after (the restart for a new language) reads it.
        /// </summary>
        public static void ApplyLanguage(string code)
        {
            SwapDictionary("Languages", code);
            Settings.Language = code;
            Save();
            LanguageChanged?.Invoke();
        }

        public static void ApplyThemeMode(string mode)
        {
            SwapDictionary("Modes", mode);
            Settings.ThemeMode = mode;
            Save();
        }

        public static void ApplyTheme(string name)
        {
            SwapDictionary("Themes", name);
            Settings.Theme = name;
            Save();
        }

        /// <summary>
        /// Replaces the application's merged dictionary from Resources/{folder} with the one
        /// named, so every DynamicResource that reads its keys updates.
        /// </summary>
        private static void SwapDictionary(string folder, string name)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            var old = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains($"/Resources/{folder}/"));
            dictionaries.Add(new ResourceDictionary { Source = new Uri($"pack://application:,,,/Resources/{folder}/{name}.xaml") });
            if (old != null) dictionaries.Remove(old);
        }
    }
}
