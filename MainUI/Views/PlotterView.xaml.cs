/*
 * Code-behind for the plotter chart that restricts OxyPlot's default mouse and keyboard handling
 * and resets the axes when a plot is selected.
 */
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Wpf;

namespace MainUI.Views
{
    /// <summary>
    /// Interaction logic for PlotterView.xaml
    /// </summary>
    public partial class PlotterView : System.Windows.Controls.UserControl
    {
        public PlotterView()
        {
            this.InitializeComponent();

            // Unbinds the left button and the four arrow keys so that clicks and arrow presses do
            // not move the view or the tracker. The snapping tracker then follows the mouse on
            // hover.
            this.PlotView.ActualController.UnbindMouseDown(OxyMouseButton.Left);
            this.PlotView.ActualController.UnbindKeyDown(OxyKey.Left);
            this.PlotView.ActualController.UnbindKeyDown(OxyKey.Right);
            this.PlotView.ActualController.UnbindKeyDown(OxyKey.Up);
            this.PlotView.ActualController.UnbindKeyDown(OxyKey.Down);
            this.PlotView.ActualController.BindMouseEnter(PlotCommands.HoverSnapTrack);
        }

        private void PlotSelected_OnChecked(object sender, RoutedEventArgs e)
        {
            // Clears any zoom or pan so the newly selected plot is shown over its full range.
            this.PlotView.ResetAllAxes();
        }
    }
}
