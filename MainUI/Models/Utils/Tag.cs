/*
 * Metadata attached to each plot series so visibility can be matched by channel, axis scale and
 * data mode.
 */
using System.Collections.Generic;

namespace MainUI.Models.Utils
{
    public enum AxisScale { Standard, DbDt, Undefined }
    public class Tag
    {
        public PlotTypes PlotType { get; set; }
        public AxisScale AxisScale { get; set; }
        public DataMode DataMode { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public List<Channel> Channels { get; set; }
        public PlotTypes? ChannelsForwardResponse { get; set; }
    }
}
