/*
 * Channel entry for the plotter's channel list whose IsSelected change raises notification.
 */
using MainUI.ViewModels;

namespace MainUI.Models.Utils
{
    public class ChannelSelect: ViewModelBase
    {
        bool _isSelected;
        public PlotTypes Channel { get; set; }
        public int ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        public bool IsSelected { get => _isSelected; set { _isSelected = value; OnPropertyChanged("IsSelected"); } }
    public ChannelSelect(PlotTypes plotType, string name) {
            this.Channel = plotType;
            // One-based number taken from the plot type's underlying value, e.g. value 0 gives 1.
            this.ChannelNumber = (int)plotType + 1;
            this.ChannelName = name;
            // New entries start selected, so every channel is shown at first.
            this.IsSelected = true;
        }
    }
}
