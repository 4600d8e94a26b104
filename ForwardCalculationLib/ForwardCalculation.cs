/*
 * Drives an external TEM modelling program through text files. Run writes the layered model, the
 * waveform, the sounding settings and one channel's gate times into the program's folder, then
 * starts the program there and waits for it. It reads response.txt back, turns each line of time
 * and dB/dt into apparent resistivity with TemMeasurement.VoltToRho, and stores the result under
 * the channel in ForwardCalculatedRhoA, replacing any earlier result for that channel.
 * SetDirToAarhusInv must be called first, and two runs on one folder overwrite each other's files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using FilesLib;
using HelperLib;

namespace ForwardCalculationLib
{
    public class ForwardCalculation
    {
        string _dirToAarhusInv;

        public Dictionary<Channel, List<Point>> ForwardCalculatedRhoA { get; } = new Dictionary<Channel, List<Point>>();

        public void SetDirToAarhusInv(string dir)
        {
            _dirToAarhusInv = dir;
        }

        /// <summary>
        /// Writes the model, the waveform and the channel's gates into the AarhusInv folder, runs AarhusInv there
        /// and stores its response (time, dB/dt in V/Am2) as apparent resistivity in ForwardCalculatedRhoA[channel].
        /// </summary>
        public void Run(ResistivityModel model, WaveformModel waveform, TemMeasurement measurement, double timeShift, double factor, Channel channel)
        {
            // The file name depends on the platform. The existence check comes before any file is
            // written, so a missing program leaves the folder untouched.
            string program = Path.Combine(_dirToAarhusInv, OperatingSystem.IsWindows() ? "AarhusInv.exe" : "AarhusInv");
            if (!File.Exists(program))
            {
                throw new FileNotFoundException("AarhusInv was not found", program);
            }

            MeasurementSample stacked = measurement.StackedVolt[channel];

            File.WriteAllLines(Path.Combine(_dirToAarhusInv, "model.txt"), model.Layers.Select(layer => Format(layer.X) + " " + Format(layer.Y)));
            File.WriteAllLines(Path.Combine(_dirToAarhusInv, "waveform.txt"), waveform.Curve.Select(point => Format(point.X) + " " + Format(point.Y)));
            File.WriteAllLines(Path.Combine(_dirToAarhusInv, "sounding.txt"), new[]
            {
                "LoopSize " + Format(measurement.LoopSize),
                "Frequency " + Format(stacked.Frequency),
                "TimeShift " + Format(timeShift),
                "Factor " + Format(factor)
            });
            // Gate times are shifted by timeShift before they are written: a gate at 1e-5 s with
            // timeShift -1.5e-6 is written as 8.5e-6.
            File.WriteAllLines(Path.Combine(_dirToAarhusInv, "gates.txt"), stacked.Data.Select(point => Format(point.X + timeShift)));

            using (Process process = Process.Start(new ProcessStartInfo(program) { WorkingDirectory = _dirToAarhusInv, UseShellExecute = false }))
            {
                process.WaitForExit();
            }

            ForwardCalculatedRhoA[channel] = File.ReadAllLines(Path.Combine(_dirToAarhusInv, "response.txt"))
                .Select(line => line.Split(' '))
                .Select(values => measurement.VoltToRho(new Point { X = double.Parse(values[0], CultureInfo.InvariantCulture), Y = double.Parse(values[1], CultureInfo.InvariantCulture) }))
                .ToList();
        }

        static string Format(double value)
        {
            // "R" round-trips the double, and the invariant culture keeps '.' as the decimal
            // point, so the values read the same on any locale.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
