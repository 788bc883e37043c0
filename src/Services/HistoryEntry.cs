using System;
using System.Text.Json.Serialization;

namespace GarsaNor.Services
{
    /// <summary>
    /// One past cleaning: when it ran and how much it freed.
    /// </summary>
    public class HistoryEntry
    {
        public DateTime Date { get; set; }
        public long Bytes { get; set; }

        [JsonIgnore]
        public string SizeStr => CleanerService.FormatBytes(Bytes);
    }
}
