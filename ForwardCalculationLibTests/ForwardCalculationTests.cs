/*
 * Runs one end-to-end forward calculation: it loads a stored measurement, builds a seven-layer
 * resistivity model and a two-ramp waveform, and runs the forward model with AarhusInv from the
 * current working directory. It then checks the apparent-resistivity output for one channel.
 */
using System.Collections.Generic;
using System.IO;
using FilesLib;
using ForwardCalculationLib;
using HelperLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace ForwardCalculationLibTests
{
    [TestClass]
    public class ForwardCalculationTests
    {
        [TestMethod]
        public void TestForwardCalculation()
        {
            // Statics
            Channel preferredChan = Channel.Channel1;

            // Set up the forward, add to it
            string aarhusInvDir = Path.Combine(Directory.GetCurrentDirectory(), "AarhusInv");
            ForwardCalculation fwd = new ForwardCalculation();
            fwd.SetDirToAarhusInv(aarhusInvDir);
            TemMeasurement dat = new TemMeasurement();
            dat.LoadData("TestData/tem_measurement_test.usf");

            ResistivityModel rm = new ResistivityModel();
            rm.AddLayer(new Point { X = 33.5, Y = 2.1 });
            rm.AddLayer(new Point { X = 46.8, Y = 11.0 });
            rm.AddLayer(new Point { X = 155.2, Y = 19.6 });
            rm.AddLayer(new Point { X = 9.8, Y = 23.0 });
            rm.AddLayer(new Point { X = 2.4, Y = 61.1 });
            rm.AddLayer(new Point { X = 270.6, Y = 148.3 });
            rm.AddLayer(new Point { X = 3, Y = 0 });

            WaveformModel wm = new WaveformModel();
            // The on-ramp rises from 0 to 1 by X = 1.0e-5, and the off-ramp falls from 1 to 0 by X
            // = 0.5e-5.
            wm.OnRamp = new List<Point>{new Point { X = 0, Y = 0 }, new Point { X = 1.0e-5, Y = 1 }};
            wm.OffRamp = new List<Point>{new Point { X = 0, Y = 1 }, new Point { X = .5e-5, Y = 0 }};
            // The curve is built from the measurement's own frequency and its negated turn-on
            // time.
            wm.CalculateModelCurve(dat.StackedVolt[preferredChan].Frequency,
                dat.StackedVolt[preferredChan].TxTurnOnTime * -1);

            fwd.Run(rm, wm, dat, -1.5e-6, 1.15, preferredChan);

            // Equal counts mean one apparent-resistivity point per stacked data sample.
            Assert.AreEqual(dat.StackedVolt[preferredChan].Data.Count, fwd.ForwardCalculatedRhoA[preferredChan].Count);
            foreach (Point rhoA in fwd.ForwardCalculatedRhoA[preferredChan])
            {
                // The message carries both X and Y, so a failure shows which point is zero,
                // negative, NaN or infinite.
                Assert.IsTrue(double.IsFinite(rhoA.Y) && rhoA.Y > 0, "rhoA " + rhoA.Y + " at " + rhoA.X);
            }
        }
    }
}
