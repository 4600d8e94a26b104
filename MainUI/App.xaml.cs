/*
 * Reads the command line, resolves the data file to show and opens the main window; any other
 * outcome logs a warning or error and ends the process with exit code 0. Logging is configured
 * before anything else, so the warnings written while checking arguments reach the log file. Only
 * the "-plotter" option leads to a window: its second argument is either a file or a folder to
 * search for a .usf file. "-rogowski", "-calibration", any other first argument, or no arguments
 * at all all stop the application.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using MainUI.Views;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace MainUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public static string[] Args;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Must run first so that every message below, including startup failures, goes to
                // the file target.
                this.SetupLogging();

                // Stays null when "-plotter" names a folder that holds no .usf file, and is then
                // passed on as null.
                FileInfo usfFileInfo = null;

                if (e.Args.Length == 0)
                {
                    LogManager.GetCurrentClassLogger().Warn("Faulty arguments provided att startup. Closing down.");
                    // Environment.Exit ends the process here, so control never reaches the window
                    // creation below.
                    Environment.Exit(0);
                }
                else
                {
                    if (e.Args[0] == "-plotter")
                    {
                        // A missing second argument or a path that does not exist throws here, and
                        // the catch block logs it and exits.
                        if ((File.GetAttributes(e.Args[1]) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            var folder = new DirectoryInfo(e.Args[1]);
                            // Takes the first .usf file directly inside the folder, not in
                            // subfolders, and matches the extension in any letter case.
                            usfFileInfo = folder.GetFiles().FirstOrDefault(x => x.Extension.ToLower() == ".usf");
                        }
                        else
                        {
                            usfFileInfo = new FileInfo(e.Args[1]);
                        }
                    }
                    else if (e.Args[0] == "-rogowski")
                    {
                        LogManager.GetCurrentClassLogger().Warn("Rogowski functionality not availables. Closing down.");
                        Environment.Exit(0);
                    }
                    else if (e.Args[0] == "-calibration")
                    {
                        LogManager.GetCurrentClassLogger().Warn("Calibration functionality not availables. Closing down.");
                        Environment.Exit(0);
                    }
                    else
                    {
                        LogManager.GetCurrentClassLogger().Warn("Faulty arguments provided att startup. Closing down.");
                        Environment.Exit(0);
                    }
                }

                var mainWindow = new MainWindow(usfFileInfo);
                MainWindow = mainWindow;
                MainWindow.Show();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                LogManager.GetCurrentClassLogger().Error("Failure while starting application: " + ex.Message);
                Environment.Exit(0);
            }
        }

        private void SetupLogging()
        {
            var config = new LoggingConfiguration();

            const string filename = "WalkTEMVisualitionTool.txt";

            // Relative name, so the log file is resolved against the process's current directory;
            // above 10,000,000 bytes it is archived, keeping one archive.
            var fileTarget = new FileTarget("logfile")
            {
                FileName = filename,
                ArchiveAboveSize = 10000000,
                MaxArchiveFiles = 1,
                ArchiveNumbering = ArchiveNumberingMode.DateAndSequence
            };

            // Records Info, Warn and Error messages; Debug and Trace are dropped.
            config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Error, fileTarget);
            LogManager.Configuration = config;
            LogManager.GetCurrentClassLogger().Info("WalkTEMVisualitionTool Starting...");
        }
    }
}
