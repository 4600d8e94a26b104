/*
 * Plain data holder pairing a channel with its frequency, on-time and selection flag.
 */
using System;

namespace MainUI.Models
{
    public class Channel
    {
        public FilesLib.Channel ChannelName { get; set; }
        public Double Frequency { get; set; }
        public Double OnTime { get; set; }
        public bool Selected { get; set; }
    }
}
