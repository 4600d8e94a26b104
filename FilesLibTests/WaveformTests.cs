/*
 * Reads a four-sample waveform text file, integrates it, and checks the time unit, the raw samples
 * and the normalised running sum.
 */
using System;
using System.Linq;
using FilesLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FilesLibTests
{
    [TestClass]
    public class WaveformTests
    {
        [TestMethod]
        public void TestLoadingWaveformData()
        {
            Waveform waveform = new Waveform();

            waveform.DeserializeTxtToData("../../../TestFiles/waveform_test.txt");

            // IntegrateData works on Data, so it runs after the file is read.
            waveform.IntegrateData();

            Assert.AreEqual(TimeUnitEnum.Us, waveform.TimeUnit);
            Assert.AreEqual(4, waveform.Data.Count);
            // The time is compared with a tolerance because the value is a parsed decimal.
            Assert.AreEqual(-30.19999656, waveform.Data[0].X, 1e-9);
            Assert.AreEqual(0.3204443, waveform.Data[0].Y);

            // running sum 0.3204443, 0.8204443, 0.7204443, 0.9204443, scaled to 0..1
            double[] expected = { 0, 0.5 / 0.6, 0.4 / 0.6, 1 };
            for (int i = 0; i < expected.Length; i++)
            {
                Assert.AreEqual(expected[i], waveform.IntegratedData[i].Y, 1e-9);
                // The integrated curve keeps the original time axis.
                Assert.AreEqual(waveform.Data[i].X, waveform.IntegratedData[i].X);
            }
            Assert.AreEqual(-0.1, waveform.Data[2].Y);  // the samples stay as read
        }
    }
}
