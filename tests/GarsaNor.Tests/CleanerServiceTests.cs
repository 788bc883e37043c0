using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using GarsaNor.Services;
using Xunit;

namespace GarsaNor.Tests
{
    public class CleanerServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own GUID folder, which
        /// Dispose removes.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "GarsaNor.Cleaner-" + Guid.NewGuid().ToString("N"));
        private readonly CleanerService _cleaner = new CleanerService();

        public CleanerServiceTests()
        {
            // root/top.tmp (5), root/a/.hidden (10), root/a/b/deep.tmp (20)
            Directory.CreateDirectory(Path.Combine(_root, "a", "b"));
            File.WriteAllBytes(Path.Combine(_root, "top.tmp"), new byte[5]);
            File.WriteAllBytes(Path.Combine(_root, "a", ".hidden"), new byte[10]);
            File.WriteAllBytes(Path.Combine(_root, "a", "b", "deep.tmp"), new byte[20]);
        }

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        [Fact]
        public async Task GetFolderSize_CountsEveryFileAtAnyDepth_AFilePath_AndZeroForAMissingPath()
        {
            // 35 = 5 + 10 + 20: the dot-named file and the file two levels down both count.
            Assert.Equal(35, await _cleaner.GetFolderSizeAsync(_root));
            Assert.Equal(20, await _cleaner.GetFolderSizeAsync(Path.Combine(_root, "a", "b", "deep.tmp")));
            Assert.Equal(0, await _cleaner.GetFolderSizeAsync(Path.Combine(_root, "missing")));
        }

        [Fact]
        public async Task CleanDirectory_EmptiesTheFolderButKeepsIt_AndDeletesAFilePath()
        {
            string file = Path.Combine(_root, "top.tmp");
            // A file path deletes only that file and leaves its sibling folder in place.
            await _cleaner.CleanDirectoryAsync(file);
            Assert.False(File.Exists(file));
            Assert.True(Directory.Exists(Path.Combine(_root, "a")));

            await _cleaner.CleanDirectoryAsync(_root);
            Assert.True(Directory.Exists(_root));
            Assert.Empty(Directory.GetFileSystemEntries(_root));

            // A missing path must not throw.
            await _cleaner.CleanDirectoryAsync(Path.Combine(_root, "missing"));
        }

        [Fact]
        public void FormatBytes_StepsThrough1024BasedUnitsWithAtMostTwoDecimals()
        {
            // Invariant culture makes the decimal separator a dot.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("0 B", CleanerService.FormatBytes(0));
            Assert.Equal("1023 B", CleanerService.FormatBytes(1023));
            Assert.Equal("1.5 KB", CleanerService.FormatBytes(1536));
            // 1398101 / 1048576 ≈ 1.3333, shown with two decimals.
            Assert.Equal("1.33 MB", CleanerService.FormatBytes(1398101));
            Assert.Equal("2 GB", CleanerService.FormatBytes(2L * 1024 * 1024 * 1024));
            // TB is the largest unit, so 1024 TB stays in TB.
            Assert.Equal("1024 TB", CleanerService.FormatBytes(1024L * 1024 * 1024 * 1024 * 1024));
        }
    }
}
