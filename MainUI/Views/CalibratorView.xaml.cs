/*
 * Code-behind for the calibration plot that changes OxyPlot's default mouse handling and resets
 * the axes when a plot is selected.
 */
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Wpf;

namespace MainUI.Views
{
    /// <summary>
    /// Interaction logic for CalibratorView.xaml
    /// </summary>
    public partial class CalibratorView : System.Windows.Controls.UserControl
    {
        public CalibratorView()
        {
            this.InitializeComponent();

            // Takes the left button away from its default tracker action and shows the snapping
            // tracker on hover instead, so no click is needed.
            this.PlotView.ActualController.UnbindMouseDown(OxyMouseButton.Left);
            this.PlotView.ActualController.BindMouseEnter(PlotCommands.HoverSnapTrack);
        }

        private void PlotSelected_OnChecked(object sender, RoutedEventArgs e)
        {
            // Clears any zoom or pan so the newly selected plot is shown over its full range.
            this.PlotView.ResetAllAxes();
        }
    }
}
