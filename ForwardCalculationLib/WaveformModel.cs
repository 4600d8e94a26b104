using System.Collections.Generic;
using HelperLib;

namespace ForwardCalculationLib
{
    public class WaveformModel
    {
        public List<Point> OnRamp { get; set; } = new List<Point>();
        public List<Point> OffRamp { get; set; } = new List<Point>();
        public List<Point> Curve { get; set; } = new List<Point>();

        /// <summary>
        /// Fills Curve with one transmitter period: the on ramp from -onTime, the off ramp from 0,
        /// then no current until the period ends.
        /// </summary>
        public void CalculateModelCurve(double frequency, double onTime)
        {
            Curve = new List<Point>();

            foreach (Point point in OnRamp)
            {
                // Moves the on ramp so that its first point lands at -onTime. Points 0 and 10 with
                // onTime 1000 give -1000 and -990.
                Curve.Add(new Point { X = point.X - OnRamp[0].X - onTime, Y = point.Y });
            }

            foreach (Point point in OffRamp)
            {
                // The off ramp starts at 0, whatever X its first point had.
                Curve.Add(new Point { X = point.X - OffRamp[0].X, Y = point.Y });
            }

            // Closes the period at 1/frequency - onTime. A frequency of 1/4000 and onTime 1000
            // give 4000 - 1000 = 3000.
            Curve.Add(new Point { X = 1 / frequency - onTime, Y = 0 });
        }
    }
}
