/*
 * Tests that HistoryService stores cleaning entries in history.json and reads them back newest
 * first, and that a missing file gives an empty list.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using GarsaNor.Services;
using Xunit;

namespace GarsaNor.Tests
{
    public class HistoryServiceTests
    {
        private readonly HistoryService _history = new HistoryService();

        /// <summary>
        /// xUnit builds a new instance for each test, so this constructor starts every test with no
        /// history file.
        /// </summary>
        public HistoryServiceTests()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarsaNor", "history.json");
            if (File.Exists(path)) File.Delete(path);
        }

        [Fact]
        public async Task SavedEntries_ComeBackNewestFirstWithTheirBytes()
        {
            await _history.SaveEntryAsync(100);
            await _history.SaveEntryAsync(2048);

            var entries = await _history.LoadHistoryAsync();

            Assert.Equal(new long[] { 2048, 100 }, entries.ConvertAll(e => e.Bytes));
            // Two quick saves can share a timestamp, so the dates only need to be non-increasing.
            Assert.True(entries[0].Date >= entries[1].Date);
        }

        [Fact]
        public async Task LoadHistory_WithoutAFile_IsEmpty()
        {
            Assert.Empty(await _history.LoadHistoryAsync());
        }
    }
}
