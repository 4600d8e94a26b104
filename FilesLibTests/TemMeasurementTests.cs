/*
 * Loads one USF test file into TemMeasurement and checks the header fields, how sweeps are grouped
 * per channel, how noise rows are handled, and the stacking statistics. Apparent resistivity is
 * checked against values computed by the local RhoA helper. Times and Base describe the channel 1
 * gates the file is expected to hold, so the expected stacked values are derived from them. A
 * second test checks that ShiftTime moves one channel's gates and refreshes the derived curves
 * while leaving other channels alone. A third checks that loop size parsing does not depend on the
 * thread culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using FilesLib;
using HelperLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FilesLibTests
{
    [TestClass]
    public class TemMeasurementTests
    {
        const string UsfFile = "../../../TestFiles/tem_measurement_test.usf";
        /// <summary>
        /// Gate times of channel 1, in the order the stacked curve is expected to list them.
        /// </summary>
        static readonly double[] Times = { 1e-5, 2e-5, 4e-5, 8e-5 };
        static readonly double[] Base = { 1e-3, 4e-4, 1e-4, 2e-5 };

        [TestMethod]
        public void ParseUsfTest()
        {
            TemMeasurement measurement = new TemMeasurement();

            measurement.LoadData(UsfFile);

            Assert.AreEqual(40, measurement.LoopSize);
            Assert.AreEqual("32632", measurement.EPSG);
            Assert.AreEqual("WalkTEM", measurement.Importer);
            Assert.AreEqual("2.1.0", measurement.Version);
            Assert.AreEqual("Line1", measurement.Profile);
            Assert.AreEqual("7", measurement.SoundingNumber);
            Assert.AreEqual(56.15, measurement.Latitude);
            Assert.AreEqual(10.2, measurement.Longitude);
            Assert.AreEqual(48.5, measurement.Elevation);

            // The file holds three channels: channel 1 has three sweeps, and channels 2 and 3 have
            // two sweeps each.
            Assert.AreEqual(3, measurement.UnstackedVolt.Count);
            Assert.AreEqual(3, measurement.UnstackedVolt[Channel.Channel1].Count);
            Assert.AreEqual(2, measurement.UnstackedVolt[Channel.Channel2].Count);
            Assert.AreEqual(2, measurement.UnstackedVolt[Channel.Channel3].Count);

            MeasurementSample first = measurement.UnstackedVolt[Channel.Channel1][0];
            Assert.AreEqual(2.5, first.Current);
            Assert.AreEqual(250, first.Frequency);
            Assert.AreEqual(-0.001, first.TxTurnOnTime);
            Assert.AreEqual(new DateTime(2019, 10, 24), first.RecordingTime);
            Assert.IsFalse(first.IsNoise);

            // the noise row of a signal sweep is dropped, the signal row of a noise sweep too
            Assert.AreEqual(4, first.Data.Count);
            MeasurementSample noise = measurement.UnstackedVolt[Channel.Channel3][0];
            Assert.IsTrue(noise.IsNoise);
            // The noise sweep has no 2e-5 gate, so gate lists can differ in length between sweeps
            // of one channel.
            CollectionAssert.AreEqual(new[] { 1e-5, 4e-5, 8e-5 }, noise.Data.Select(p => p.X).ToArray());

            // sweeps of channel 1 hold 1, 2 and 3 times Base: mean 2 * Base, standard deviation Base
            for (int i = 0; i < Times.Length; i++)
            {
                Assert.AreEqual(Times[i], measurement.StackedVolt[Channel.Channel1].Data[i].X, 1e-15);
                Assert.AreEqual(2 * Base[i], measurement.StackedVolt[Channel.Channel1].Data[i].Y, 1e-12);
                // With sweeps of 1, 2 and 3 times Base, the deviations are -1, 0 and 1 times Base.
                // Dividing their sum of squares (2) by n - 1 = 2 gives exactly Base, so this
                // implies the sample standard deviation rather than the population one.
                Assert.AreEqual(Base[i], measurement.VoltStd[Channel.Channel1][i].Y, 1e-12);

                // The expected stacked resistivity is the mean of the per-sweep resistivities, not
                // RhoA of the mean voltage. Because RhoA scales as voltage to the power -2/3, the
                // two differ.
                double meanRho = measurement.UnstackedVolt[Channel.Channel1].Average(s => RhoA(s.Data[i]));
                Assert.AreEqual(meanRho, measurement.StackedRhoA[Channel.Channel1].Data[i].Y, meanRho * 1e-9);
                Assert.AreEqual(RhoA(first.Data[i]), measurement.UnstackedRhoA[Channel.Channel1][0].Data[i].Y, meanRho * 1e-9);
            }
            // Each stacked curve carries its own channel's frequency.
            Assert.AreEqual(250, measurement.StackedVolt[Channel.Channel1].Frequency);
            Assert.AreEqual(25, measurement.StackedVolt[Channel.Channel2].Frequency);
        }

        [TestMethod]
        public void ShiftTimeMovesTheGatesAndRecalculatesRhoA()
        {
            TemMeasurement measurement = new TemMeasurement();
            measurement.LoadData(UsfFile);

            // Only channel 1 is shifted by 1e-6.
            measurement.ShiftTime(1e-6, Channel.Channel1);

            for (int i = 0; i < Times.Length; i++)
            {
                Point shifted = measurement.UnstackedVolt[Channel.Channel1][1].Data[i];
                Assert.AreEqual(Times[i] + 1e-6, shifted.X, 1e-15);
                // Resistivity must be recomputed at the shifted time, not just moved along with
                // it.
                Assert.AreEqual(RhoA(shifted), measurement.UnstackedRhoA[Channel.Channel1][1].Data[i].Y, RhoA(shifted) * 1e-9);
                Assert.AreEqual(Times[i] + 1e-6, measurement.StackedRhoA[Channel.Channel1].Data[i].X, 1e-15);
                Assert.AreEqual(Times[i] + 1e-6, measurement.RhoAStd[Channel.Channel1][i].X, 1e-15);
            }
            // Channel 2's first gate stays at 2e-5, which shows the shift did not leak to other
            // channels.
            Assert.AreEqual(2e-5, measurement.StackedVolt[Channel.Channel2].Data[0].X, 1e-15);
        }

        [TestMethod]
        public void LoopSizeIsReadWithADecimalPointWhateverTheCulture()
        {
            string file = Path.GetTempFileName();
            // The temporary copy differs from the test file only in its loop size line.
            File.WriteAllText(file, File.ReadAllText(UsfFile).Replace("/LOOP_SIZE: 40,40", "/LOOP_SIZE: 12.5,12.5"));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses the comma as its decimal separator, so a culture-dependent parse would
            // not read "12.5" as 12.5.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                TemMeasurement measurement = new TemMeasurement();
                measurement.LoadData(file);
                Assert.AreEqual(12.5f, measurement.LoopSize);
            }
            finally
            {
                // Restoring the thread's culture and deleting the file in finally keeps a failed
                // assertion from affecting later tests.
                CultureInfo.CurrentCulture = culture;
                File.Delete(file);
            }
        }

        // late-time apparent resistivity of a 40 m x 40 m central loop
        static double RhoA(Point volt)
        {
            double mu0 = 4 * Math.PI * 1e-7;
            // 1600 is the 40 * 40 loop area. The sweep current does not appear, so the measured
            // voltage enters the formula as stored.
            return Math.Pow(1600 / (20 * volt.Y), 2.0 / 3) * Math.Pow(mu0 / volt.X, 5.0 / 3) / Math.PI;
        }
    }
}
