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

            waveform.DeserializeTxtToData("..\\..\\..\\..\\TestFiles\\waveform_test.txt");

            waveform.IntegrateData();

            Assert.AreEqual(TimeUnitEnum.MicroSeconds, waveform.TimeUnit);
            Assert.AreEqual(1007, waveform.Data.Count);
            Assert.AreEqual(-30.19999656, waveform.Data[0].X);
            Assert.AreEqual(0.3204443, waveform.Data[0].Y);
        }
    }
}
