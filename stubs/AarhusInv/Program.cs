// Stand-in for AarhusInv, Aarhus University's TEM modelling program, which can't be had here.
// It reads the files that ForwardCalculationLib.ForwardCalculation.Run writes into its folder
// (model.txt: "rho bottom-depth" per layer, 0 for the half-space; waveform.txt: "time current";
// sounding.txt: "LoopSize <m>" among other keys; gates.txt: one gate time in s per line) and writes
// response.txt: "time dB/dt" in V/Am2 per gate. For each gate time t the central-loop response is that
// of an equivalent half-space, V(t) = A * (mu0/t)^(5/2) / (20 * (pi*rho)^(3/2)), the inverse of
// TemMeasurement.VoltToRho, with rho the resistivity of the layer that holds the diffusion depth
// sqrt(2*t*rho/mu0), convolved with the waveform: the sum over the curve's segments of the drop in
// current across the segment times V(t - tau) at the segment's middle time tau, where t - tau > 0.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace AarhusInv
{
    class Program
    {
        const double Mu0 = 4 * Math.PI * 1e-7;

        static void Main()
        {
            double[][] layers = ReadRows("model.txt");
            double[][] curve = ReadRows("waveform.txt");
            double loopSize = double.Parse(File.ReadAllLines("sounding.txt").First(line => line.StartsWith("LoopSize ")).Split(' ')[1], CultureInfo.InvariantCulture);
            double area = loopSize * loopSize;

            var response = File.ReadAllLines("gates.txt").Select(line => double.Parse(line, CultureInfo.InvariantCulture)).Select(time =>
            {
                double volt = 0;
                for (int i = 1; i < curve.Length; i++)
                {
                    double delay = time - (curve[i - 1][0] + curve[i][0]) / 2;
                    if (delay > 0)
                    {
                        volt += (curve[i - 1][1] - curve[i][1]) * StepResponse(delay, area, layers);
                    }
                }
                return time.ToString("R", CultureInfo.InvariantCulture) + " " + volt.ToString("R", CultureInfo.InvariantCulture);
            });

            File.WriteAllLines("response.txt", response);
        }

        static double StepResponse(double time, double area, double[][] layers)
        {
            double rho = layers[0][0];
            for (int iteration = 0; iteration < 5; iteration++)
            {
                double depth = Math.Sqrt(2 * time * rho / Mu0);
                rho = layers.First(layer => layer[1] == 0 || layer[1] > depth)[0];
            }
            return area * Math.Pow(Mu0 / time, 2.5) / (20 * Math.Pow(Math.PI * rho, 1.5));
        }

        static double[][] ReadRows(string file)
        {
            return File.ReadAllLines(file)
                .Select(line => line.Split(' ').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray())
                .ToArray();
        }
    }
}
