/*
 * Chooses between two startup paths based on a case-insensitive "-startup" argument. With the
 * argument, it loads settings and creates the main window, showing it only when StartMinimized is
 * off. Without it, a splash window stays up through settings loading and a further one-second
 * wait. On exit, settings are saved.
 */
using System;
using System.Linq;
using System.Windows;
using GarsaNor.Services;

namespace GarsaNor
{
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            bool isStartupRelaunch = e.Args.Contains("-startup", StringComparer.OrdinalIgnoreCase);

            if (isStartupRelaunch)
            {
                // Settings must be loaded before MainWindow is constructed, because its
                // constructor reads ConfigManager.Settings.
                ConfigManager.Load();
                MainWindow mainWindow = new MainWindow();
                if (ConfigManager.Settings.StartMinimized)
                {
                    // The window is created but never shown here, so only the tray icon set up in
                    // its constructor can bring it up.
                    mainWindow.Hide();
                }
                else
                {
                    mainWindow.Show();
                }
            }
            else
            {
                Views.SplashWindow splash = new Views.SplashWindow();
                splash.Show();

                ConfigManager.Load();
                
                // Splash screen için minimum bekleme süresi
                await System.Threading.Tasks.Task.Delay(1000);
                
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();
                splash.Close();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ConfigManager.Save();
            base.OnExit(e);
        }
    }
}
