/*
 * Reads a tab-separated waveform text file into time/value points and can turn them into a
 * normalized running sum. DeserializeTxtToData must run first, because IntegrateData reads Data
 * and replaces IntegratedData with cumulative sums scaled to the range 0 to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HelperLib;

namespace FilesLib
{
    public enum TimeUnitEnum
    {
        Ms,
        Us,
        None
    }

    public class Waveform
    {
        string FileName { get; set; }
        public List<Point> Data { get; } = new List<Point>();
        public List<Point> IntegratedData { get; set; } = new List<Point>();
        public TimeUnitEnum TimeUnit { get; private set; } = TimeUnitEnum.None;

        public void DeserializeTxtToData(string fileName)
        {
            FileName = fileName;
            string[] dataRow = System.IO.File.ReadAllLines(fileName);

            // The unit comes from the first column of the second line with parentheses trimmed,
            // e.g. "(ms)" gives Ms.
            string unit = dataRow[1].Split('\t')[0].Trim('(', ')');

            TimeUnit = unit switch
            {
                "us" => TimeUnitEnum.Us,
                "ms" => TimeUnitEnum.Ms,
                _ => TimeUnitEnum.None,
            };


            try
            {
                // Millisecond times are multiplied by 1000 so stored times are in microseconds;
                // other units keep their values, and TimeUnit is set to Us in every case.
                double factorTime = TimeUnit == TimeUnitEnum.Ms ? 1000 : 1;

                TimeUnit = TimeUnitEnum.Us;

                // Data rows start on the fourth line, with time in column 0 and the value in
                // column 2. A row that fails to parse ends reading there, keeping the points added
                // before it, and the exception is discarded.
                for (int i = 3; i < dataRow.Length; i++)
                {
                    string[] columns = dataRow[i].Split('\t');

                    double timeValue = double.Parse(columns[0], System.Globalization.CultureInfo.InvariantCulture) * factorTime;
                    double voltage = double.Parse(columns[2], System.Globalization.CultureInfo.InvariantCulture);

                    Point dataPoint = new Point
                    {
                        X = timeValue,
                        Y = voltage,
                    };

                    Data.Add(dataPoint);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each point's Y becomes the sum of all Y values up to it, e.g. 1, 2, 3 become 1, 3, 6,
        /// before normalizing. Empty Data throws when the first point is read.
        /// </summary>
        public void IntegrateData()
        {
            Point[] dataPoints = new Point[Data.Count];
            dataPoints[0] = new Point
            {
                X = Data[0].X,
                Y = Data[0].Y,

            };

            for (int i = 1; i < Data.Count; i++)
            {
                var point = new Point { X = Data[i].X, Y = Data[i].Y };
                point.Y += dataPoints[i - 1].Y;

                dataPoints[i] = point;
            }

            IntegratedData = NormalizeData(new List<Point>(dataPoints));
        }

        /// <summary>
        /// Maps the smallest Y to 0 and the largest to 1: 1, 3, 6 become 0, 0.4, 1. If all Y values
        /// are equal the division is zero by zero and every Y becomes NaN.
        /// </summary>
        private static List<Point> NormalizeData(List<Point> inputData)
        {
            double maxValue = inputData.Max(point => point.Y);
            double minValue = inputData.Min(point => point.Y);

            return inputData.Select(point => new Point { X = point.X, Y = (point.Y - minValue) / (maxValue - minValue) }).ToList();
        }
    }
}
