using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace GarsaNor.Services
{
    /// <summary>
    /// Keeps the past cleanings in history.json beside the settings, newest first.
    /// </summary>
    public class HistoryService
    {
        private static string HistoryPath => Path.Combine(ConfigManager.AppDataFolder, "history.json");

        public async Task SaveEntryAsync(long bytes)
        {
            var history = await LoadHistoryAsync();
            // Inserting at index 0 keeps the list newest first, and every save rewrites the whole
            // file.
            history.Insert(0, new HistoryEntry { Date = DateTime.Now, Bytes = bytes });
            // The folder may not exist yet on the first save.
            Directory.CreateDirectory(ConfigManager.AppDataFolder);
            await File.WriteAllTextAsync(HistoryPath, JsonSerializer.Serialize(history));
        }

        public async Task<List<HistoryEntry>> LoadHistoryAsync()
        {
            if (!File.Exists(HistoryPath)) return new List<HistoryEntry>();
            // A file holding JSON null also gives an empty list.
            return JsonSerializer.Deserialize<List<HistoryEntry>>(await File.ReadAllTextAsync(HistoryPath)) ?? new List<HistoryEntry>();
        }
    }
}
