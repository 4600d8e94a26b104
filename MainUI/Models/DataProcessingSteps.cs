/*
 * Mutable holder for waveform marker points, processing steps stored as type-and-two-integer
 * tuples, and ramp index fields that all start at zero.
 */
using System;
using System.Collections.Generic;
using HelperLib;
using MainUI.Models.Utils;

namespace MainUI.Models
{
    public class DataProcessingSteps
    {
        public IList<Point> WaveFormMarkers;
        public IList<Tuple<ProcessingType, int, int>> ProcessingSteps;
        
        public int RampStartIndex = 0;
        public int RampEndIndex = 0;
        
        public int OnRampIndex = 0;
        public int OffRampIndex = 0;

        /// <summary>
        /// Both lists start empty, so callers can add to them without null checks.
        /// </summary>
        public DataProcessingSteps() {
            ProcessingSteps = new List<Tuple<ProcessingType, int, int>>();
            WaveFormMarkers = new List<Point>();
        }
    }
}
