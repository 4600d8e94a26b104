/*
 * Runs ForwardCalculation against the program in the AarhusInv folder under the working folder and
 * checks the modelling rules it must meet. A half-space gives its own resistivity back at each
 * gate. A two-layer model switches value once the diffusion depth passes the top layer.
 * WaveformModel.CalculateModelCurve lays out one period in time, and a missing program raises
 * FileNotFoundException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FilesLib;
using ForwardCalculationLib;
using HelperLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace ForwardCalculationLibTests
{
    [TestClass]
    public class ForwardCalculationRuleTests
    {
        /// <summary>
        /// Uses the gate times of the sample measurement file with no time shift and factor 1, and
        /// returns channel 1's apparent resistivity.
        /// </summary>
        static List<Point> StepOffResponse(params Point[] layers)
        {
            ForwardCalculation fwd = new ForwardCalculation();
            fwd.SetDirToAarhusInv(Path.Combine(Directory.GetCurrentDirectory(), "AarhusInv"));
            TemMeasurement dat = new TemMeasurement();
            dat.LoadData("TestData/tem_measurement_test.usf");
            ResistivityModel rm = new ResistivityModel();
            foreach (Point layer in layers)
            {
                rm.AddLayer(layer);
            }
            WaveformModel stepOff = new WaveformModel
            {
                Curve = new List<Point> { new Point { X = -1e-3, Y = 1 }, new Point { X = 0, Y = 1 }, new Point { X = 0, Y = 0 } }
            };

            fwd.Run(rm, stepOff, dat, 0, 1, Channel.Channel1);

            return fwd.ForwardCalculatedRhoA[Channel.Channel1];
        }

        [TestMethod]
        public void StepOffResponseGivesBackTheLayersResistivity()
        {
            // gates at 10, 20, 40 and 80 us
            List<Point> halfSpace = StepOffResponse(new Point { X = 25, Y = 0 });
            CollectionAssert.AreEqual(new[] { 1e-5, 2e-5, 4e-5, 8e-5 }, halfSpace.Select(p => p.X).ToArray());
            foreach (Point rhoA in halfSpace)
            {
                // The tolerance is a relative 1e-9 of the expected 25 ohm-m.
                Assert.AreEqual(25, rhoA.Y, 25 * 1e-9);
            }

            // diffusion depth in 10 ohm-m: 12.6 m at 10 us, 17.8 m at 20 us, 25.2 m at 40 us: below the top layer's 20 m
            List<Point> twoLayers = StepOffResponse(new Point { X = 10, Y = 20 }, new Point { X = 100, Y = 0 });
            CollectionAssert.AreEqual(new[] { 10.0, 10, 100, 100 }, twoLayers.Select(p => System.Math.Round(p.Y, 6)).ToArray());
        }

        [TestMethod]
        public void CalculateModelCurveSpansOnePeriod()
        {
            WaveformModel wm = new WaveformModel
            {
                OnRamp = new List<Point> { new Point { X = 0, Y = 0 }, new Point { X = 10, Y = 1 } },
                OffRamp = new List<Point> { new Point { X = 0, Y = 1 }, new Point { X = 5, Y = 0 } }
            };

            // With period 4000 and on time 1000, the on ramp moves to start at -1000 (its points 0
            // and 10 become -1000 and -990). The off ramp stays at 0 and 5, and the closing zero
            // point lands at 4000 - 1000 = 3000.
            wm.CalculateModelCurve(1.0 / 4000, 1000);

            CollectionAssert.AreEqual(new double[] { -1000, -990, 0, 5, 3000 }, wm.Curve.Select(p => p.X).ToArray());
            CollectionAssert.AreEqual(new double[] { 0, 1, 1, 0, 0 }, wm.Curve.Select(p => p.Y).ToArray());
        }

        [TestMethod]
        public void RunWithoutAarhusInvThrowsFileNotFound()
        {
            ForwardCalculation fwd = new ForwardCalculation();
            // A fresh, empty temporary folder holds no program file.
            fwd.SetDirToAarhusInv(Directory.CreateTempSubdirectory().FullName);
            TemMeasurement dat = new TemMeasurement();
            dat.LoadData("TestData/tem_measurement_test.usf");

            Assert.ThrowsExactly<FileNotFoundException>(() => fwd.Run(new ResistivityModel(), new WaveformModel(), dat, 0, 1, Channel.Channel1));
        }
    }
}
