/*
 * Checks that FileInfo.DeserializeFileInfoJson fills a nested path tree from a JSON test file: the
 * USF path, plus the on-ramp and off-ramp waveform paths for both LM and HM.
 */
using FilesLib;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace FilesLibTests
{
    [TestClass]
    public class FileInfoTests
    {
        [TestMethod]
        public void TestDeserializingJsonFileToFileInfo()
        {
            // FileInfo resolves to FilesLib's type because System.IO is not imported in this file.
            FileInfo info = new FileInfo();

            // The path is relative to the test run's working directory.
            info.DeserializeFileInfoJson("../../../TestFiles/file_info_test.json");

            Assert.AreEqual("C:\\Users\\user1\\Desktop\\test_waveform_WalkTEM\\HM_LM_12V\\20191024_083056_937_Station1.usf", info.Paths.UsfPath);
            Assert.AreEqual("C:\\Users\\user1\\Desktop\\test_waveform_WalkTEM\\HM_LM_12V\\WT_UW_LM_On_40x40_12V.txt", info.Paths.WaveformPaths.LM.OnRamp);
            Assert.AreEqual("C:\\Users\\user1\\Desktop\\test_waveform_WalkTEM\\HM_LM_12V\\WT_UW_LM_Off_40x40_12V.txt", info.Paths.WaveformPaths.LM.OffRamp);
            Assert.AreEqual("C:\\Users\\user1\\Desktop\\test_waveform_WalkTEM\\HM_LM_12V\\WT_UW_HM_On_40x40_12V.txt", info.Paths.WaveformPaths.HM.OnRamp);
            Assert.AreEqual("C:\\Users\\user1\\Desktop\\test_waveform_WalkTEM\\HM_LM_12V\\WT_UW_HM_Off_40x40_12V.txt", info.Paths.WaveformPaths.HM.OffRamp);
        }
    }
}
