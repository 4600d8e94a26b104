/*
 * Picks the start view: a CalibratorViewModel when no file is given, otherwise a PlotterViewModel
 * loading that file.
 */
using System.IO;
using System.Windows;

namespace MainUI.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        public ViewModelBase CurrentView { get; set; }

        public MainWindowViewModel(FileInfo usfFileInfo)
        {
            CurrentView = usfFileInfo == null ? new CalibratorViewModel() : (ViewModelBase)new PlotterViewModel(usfFileInfo);
        }
    }
}
