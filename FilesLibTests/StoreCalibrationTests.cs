/*
 * Checks that StoreCalibration.Store serializes its Calibration as Calibration.json in the current
 * working folder. One channel is set, and the file is read back with System.Text.Json into
 * ChannelCalibrations and compared. The file is deleted before and after, so a leftover can
 * neither satisfy nor disturb a later run.
 */
using System.IO;
using System.Text.Json;
using FilesLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FilesLibTests
{
    [TestClass]
    public class StoreCalibrationTests
    {
        [TestMethod]
        public void StoreWritesCalibrationJsonIntoTheWorkingFolder()
        {
            string file = Path.Combine(Directory.GetCurrentDirectory(), "Calibration.json");
            File.Delete(file);
            StoreCalibration store = new StoreCalibration();
            store.Calibration.ChannelB1 = new CalibrationParameters { TimeShift = -1.5e-6, Factor = 1.15, WaveformCurve = { 0, 1 }, WaveformType = "LM" };

            store.Store();

            ChannelCalibrations read = JsonSerializer.Deserialize<ChannelCalibrations>(File.ReadAllText(file));
            Assert.AreEqual(-1.5e-6, read.ChannelB1.TimeShift);
            Assert.AreEqual(1.15, read.ChannelB1.Factor);
            CollectionAssert.AreEqual(new double[] { 0, 1 }, read.ChannelB1.WaveformCurve);
            Assert.AreEqual("LM", read.ChannelB1.WaveformType);
            // ChannelA1 was never set, so it is expected to come back with WaveformType "None".
            Assert.AreEqual("None", read.ChannelA1.WaveformType);
            File.Delete(file);
        }
    }
}
