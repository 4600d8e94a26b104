using System;
using System.Linq;
using FilesLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FilesLibTests
{
    [TestClass]
    public class TemMeasurementTests
    {
        [TestMethod]
        public void ParseUsfTest()
        {
            TemMeasurement measurement = new TemMeasurement();

            measurement.LoadData("..\\..\\..\\..\\TestFiles\\tem_measurement_test.usf");

            Assert.AreEqual(40, measurement.LoopSize);

            Assert.AreEqual(5, measurement.UnstackedVolt.Count);
            Assert.AreEqual(26, measurement.UnstackedVolt[Channel.TX].Count);
            Assert.AreEqual(26, measurement.UnstackedVolt[Channel.HM].Count);
            Assert.AreEqual(26, measurement.UnstackedVolt[Channel.LM].Count);
            Assert.AreEqual(26, measurement.UnstackedVolt[Channel.Gate].Count);
            Assert.AreEqual(0, measurement.UnstackedVolt[Channel.Auxillary].Count);
        }
    }
}
