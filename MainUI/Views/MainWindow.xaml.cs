/*
 * Main window code-behind that builds its view model from the chosen data file, maximizes the
 * window once it has loaded and logs a warning before closing.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MainUI.ViewModels;
using NLog;
using WindowState = System.Windows.WindowState;

namespace MainUI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow(FileInfo usfFileInfo)
        {
            this.InitializeComponent();

            // A null usfFileInfo is passed on unchanged when no .usf file was found.
            this.DataContext = new MainWindowViewModel(usfFileInfo);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Maximized on Loaded rather than in the constructor, so it applies after the window
            // has appeared.
            this.WindowState = WindowState.Maximized;
        }

        private void CloseCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LogManager.GetCurrentClassLogger().Warn("Closing application.");
            this.Close();
        }
    }
}
