/*
 * Finds the largest files on fixed drives and lets the user open their folder or delete them. The
 * drive combo holds an All Disks entry tagged ALL plus each ready fixed drive. A scan runs
 * ScanFolders on a worker thread. ScanFolders walks each chosen root through
 * ScanDirectoryInternal, collects files above 100 MB and keeps the 50 biggest. Row buttons carry a
 * path or a LargeItem in their Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GarsaNor.Services;

namespace GarsaNor.Views
{
    /// <summary>
    /// One result row. For files, Path holds the containing directory, so the full path is Path
    /// joined with Name.
    /// </summary>
    public class LargeItem
    {
        public string Name { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public bool IsFile { get; set; } = true;
        public long Size { get; set; } // bytes
        public string SizeStr => CleanerService.FormatBytes(Size);
        public string TypeIcon => IsFile ? "\uE8A5" : "\uE8B7";
    }

    public partial class LargeFilesView : UserControl
    {
        public LargeFilesView()
        {
            InitializeComponent();
            PopulateDrives();
        }

        private void PopulateDrives()
        {
            try
            {
                ComboDrives.Items.Clear();
                string allDisks = "All Disks";
                // Falls back to the literal text when the resource lookup throws or yields null.
                try { allDisks = Application.Current.FindResource("StrAllDisks")?.ToString() ?? "All Disks"; } catch { }
                // Anonymous items carry a display Name and a Path. The sentinel ALL means every
                // fixed drive and is read back in BtnScan_Click.
                ComboDrives.Items.Add(new { Name = allDisks, Path = "ALL" });
                foreach (var d in DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed))
                {
                    ComboDrives.Items.Add(new { Name = d.Name, Path = d.RootDirectory.FullName });
                }
                ComboDrives.SelectedIndex = 0;
                ComboDrives.DisplayMemberPath = "Name";
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "LargeFiles.PopulateDrives");
            }
        }

        private async void BtnScan_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button prevents overlapping scans, and clearing the list hides old
            // results while a scan runs.
            BtnScan.IsEnabled = false;
            ScanProgress.Visibility = Visibility.Visible;
            LargeFilesList.ItemsSource = null;

            // dynamic is used because the combo items are anonymous types. A null selection falls
            // back to ALL.
            dynamic selectedItem = ComboDrives.SelectedItem;
            string drivePath = selectedItem?.Path ?? "ALL";

            // The directory walk runs off the UI thread. The continuation resumes on it, so the
            // list and the button can be updated afterwards.
            var items = await Task.Run(() => ScanFolders(drivePath));

            LargeFilesList.ItemsSource = items;
            ScanProgress.Visibility = Visibility.Hidden;
            BtnScan.IsEnabled = true;
        }

        private void BtnOpenLocation_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string path)
            {
                OpenFileLocation(path);
            }
        }

        private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is LargeItem item)
            {
                DeleteItem(item);
            }
        }

        private List<LargeItem> ScanFolders(string selectedPath)
        {
            var items = new List<LargeItem>();
            var scanPaths = new List<string>();

            // ALL expands to the ready fixed drives at scan time, not to the list captured when
            // the combo was filled.
            if (selectedPath == "ALL")
            {
                try { scanPaths.AddRange(DriveInfo.GetDrives().Where(d => d.IsReady && d.DriveType == DriveType.Fixed).Select(d => d.RootDirectory.FullName)); }
                catch (Exception ex) { Logger.LogError(ex, "LargeFiles.ScanFolders (All Drives)"); }
            }
            else
            {
                scanPaths.Add(selectedPath);
            }

            foreach (var path in scanPaths)
            {
                ScanDirectoryInternal(path, items, 0);
            }

            // Sorts by size, largest first, and keeps at most 50. For example, 120 matches yield
            // the 50 largest, and 30 matches are all returned.
            return items.OrderByDescending(x => x.Size).Take(50).ToList();
        }

        private void ScanDirectoryInternal(string path, List<LargeItem> items, int depth = 0)
        {
            // The root is depth 0, so folders down to 10 levels below it are read and deeper ones
            // are ignored.
            if (depth > 10) return;
            if (!Directory.Exists(path)) return;

            // An unreadable folder is logged and skipped without ending the scan. The inner
            // catches do the same for each file and each subfolder.
            try
            {
                var dir = new DirectoryInfo(path);
                var allFiles = dir.GetFiles();
                foreach (var file in allFiles)
                {
                    try
                    {
                        if (file.Attributes.HasFlag(FileAttributes.System) || file.Attributes.HasFlag(FileAttributes.Hidden)) continue;
                        // Only files strictly larger than 104,857,600 bytes are kept, so a file of
                        // exactly 100 MB is left out.
                        if (file.Length > 100 * 1024 * 1024) // 100 MB threshold
                        {
                            // DirectoryName can be null, and the scanned folder path is used in
                            // that case.
                            items.Add(new LargeItem { Name = file.Name, Path = file.DirectoryName ?? path, Size = file.Length, IsFile = true });
                        }
                    }
                    catch (Exception ex) { Logger.LogError(ex, $"ScanInternal (File: {file.FullName})"); }
                }

                var allDirs = dir.GetDirectories();
                foreach (var d in allDirs)
                {
                    try
                    {
                        // Reparse points such as junctions are not followed, so the walk cannot
                        // loop back into a tree it has already visited.
                        if (d.Attributes.HasFlag(FileAttributes.System) || d.Attributes.HasFlag(FileAttributes.Hidden) || d.Attributes.HasFlag(FileAttributes.ReparsePoint)) continue;
                        ScanDirectoryInternal(d.FullName, items, depth + 1);
                    }
                    catch (Exception ex) { Logger.LogError(ex, $"ScanInternal (Dir: {d.FullName})"); }
                }
            }
            catch (Exception exGlobal) 
            { 
                Logger.LogError(exGlobal, $"ScanInternal (General: {path})");
            }
        }

        private long GetDirSizeSafe(DirectoryInfo d, int depth = 0)
        {
            if (depth > 64) return 0;
            long size = 0;
            try
            {
                if (d.Attributes.HasFlag(FileAttributes.System) || d.Attributes.HasFlag(FileAttributes.ReparsePoint)) return 0;

                var files = d.GetFiles();
                foreach (var f in files)
                {
                    try { if (!f.Attributes.HasFlag(FileAttributes.System)) size += f.Length; } catch { }
                }
                var dirs = d.GetDirectories();
                foreach (var dir in dirs)
                {
                    size += GetDirSizeSafe(dir, depth + 1);
                }
            }
            catch (Exception ex) { Logger.LogError(ex, $"GetDirSizeSafe (Dir: {d.FullName})"); }
            return size;
        }

        public void OpenFileLocation(string path)
        {
            try
            {
                // An existing file is passed as /select, so Explorer opens its folder with the
                // file highlighted. A directory opens directly, and a path that exists as neither
                // does nothing.
                var psi = new ProcessStartInfo("explorer.exe");
                if (File.Exists(path))
                {
                    psi.ArgumentList.Add("/select," + path);
                }
                else if (Directory.Exists(path))
                {
                    psi.ArgumentList.Add(path);
                }
                else return;
                
                Process.Start(psi);
            }
            catch (Exception ex) { Logger.LogError(ex, "OpenFileLocation"); }
        }

        /// <summary>
        /// Nothing awaits this async void method, so errors are logged here. A directory is first
        /// emptied through CleanerService, then removed non-recursively, which succeeds only if it
        /// ended up empty.
        /// </summary>
        public async void DeleteItem(LargeItem item)
        {
            try
            {
                if (item.IsFile && File.Exists(Path.Combine(item.Path, item.Name)))
                {
                    await Task.Run(() => File.Delete(Path.Combine(item.Path, item.Name)));
                }
                else if (!item.IsFile && Directory.Exists(item.Path))
                {
                    var cleaner = new CleanerService();
                    await cleaner.CleanDirectoryAsync(item.Path);
                    await Task.Run(() => {
                        try { Directory.Delete(item.Path, false); }
                        catch (Exception ex) { Logger.LogError(ex, $"DeleteItem (Dir Delete: {item.Path})"); }
                    });
                }

                // The row is removed whenever no exception occurred, even if nothing existed on
                // disk. Resetting ItemsSource makes the plain List re-render, since it raises no
                // change notifications.
                if (LargeFilesList.ItemsSource is List<LargeItem> list)
                {
                    list.Remove(item);
                    LargeFilesList.ItemsSource = null;
                    LargeFilesList.ItemsSource = list;
                }
            }
            catch (Exception ex) { Logger.LogError(ex, $"DeleteItem ({item.Path})"); }
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            CustomMessageBox.Show(Window.GetWindow(this), "Büyük Dosyalar",
                "Disk alanınızı en çok kullanan büyük dosyaları tarayıp bulabilir ve gereksiz olanları silerek yer açabilirsiniz.",
                CustomMessageBoxButton.Ok);
        }
    }
}
