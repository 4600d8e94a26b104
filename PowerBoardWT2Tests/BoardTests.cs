/*
 * Checks ACollOfGets end to end against the PowerBoard program from stubs, started through dotnet
 * with the Readings below on its command line. StartBoard waits for the board's first output line,
 * which names the port, so the port link exists before Initialize or InitializeRaw opens it.
 * StopBoard ends the board by closing its standard input. One test covers Poll, Power and About;
 * the other covers the older PollOld, ExtrasOld and AboutOld path and what a poll does once the
 * board is gone. Each test uses its own port name.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PowerBoardWT2;

namespace PowerBoardWT2Tests
{
    // Through the power-board stand-in (stubs/PowerBoard) on a pseudo-terminal, linked as the COM port in the working folder.
    [TestClass]
    public class BoardTests
    {
        /// <summary>
        /// Battery presence is not given, so the board keeps both batteries present. AssertReadings
        /// and the extras checks expect exactly these values.
        /// </summary>
        static readonly string[] Readings =
        {
            "ac=1", "ext=23456", "version=9.8.7",
            "v1=16100", "i1=700", "lvl1=77", "chg1=0", "t1=31", "cap1=4900",
            "v2=15500", "i2=300", "lvl2=55", "chg2=1", "t2=29", "cap2=4400"
        };

        static Process StartBoard(string port)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PowerBoard.dll"));
            start.ArgumentList.Add(port);
            foreach (string reading in Readings)
            {
                start.ArgumentList.Add(reading);
            }
            Process board = Process.Start(start);
            StringAssert.Contains(board.StandardOutput.ReadLine(), port);
            return board;
        }

        static void StopBoard(Process board)
        {
            board.StandardInput.Close();
            // Closing standard input ends the board's read loop, which removes the port link. A
            // board still running after 5 s is killed.
            if (!board.WaitForExit(5000))
            {
                board.Kill();
            }
        }

        // as the board was told in Readings
        static void AssertReadings(PollOutput poll)
        {
            Assert.IsTrue(poll.IsExternalPower);
            Assert.AreEqual(23456, poll.ExternalVoltage);
            Assert.IsTrue(poll.IsBatOneConnected);
            Assert.AreEqual(16100, poll.BatOneVoltage);
            Assert.AreEqual(77, poll.BatOneChargeLevel);
            Assert.IsFalse(poll.IsBatOneCharging);
            Assert.IsTrue(poll.IsBatTwoConnected);
            Assert.AreEqual(15500, poll.BatTwoVoltage);
            Assert.AreEqual(55, poll.BatTwoChargeLevel);
            Assert.IsTrue(poll.IsBatTwoCharging);
        }

        [TestMethod]
        public void PollPowerAndAboutAsProgramMainCallsThem()
        {
            Process board = StartBoard("COM61");
            try
            {
                ACollOfGets gets = new ACollOfGets();
                Assert.IsTrue(gets.Initialize("COM61"));
                // A "press" line makes the board report the power button ahead of its status
                // lines. The pause gives it time to do so before polling.
                board.StandardInput.WriteLine("press");
                board.StandardInput.Flush();
                System.Threading.Thread.Sleep(300);

                AssertReadings(gets.Poll());

                // The press is expected to be reported by the first Power call only, and cleared
                // after it.
                Assert.IsTrue(gets.Power().IsPowerButtonPressed);
                Assert.IsFalse(gets.Power().IsPowerButtonPressed);

                PollAbout about = gets.About();
                Assert.AreEqual("9.8.7", about.FirmwareVersion);
                Assert.IsFalse(about.IsError);
            }
            finally
            {
                StopBoard(board);
            }
        }

        [TestMethod]
        public void OlderRequestPathReadsTheSameReadings()
        {
            Process board = StartBoard("COM62");
            try
            {
                ACollOfGets gets = new ACollOfGets();
                Assert.IsTrue(gets.InitializeRaw("COM62"));

                PollOutput poll = gets.PollOld();
                Assert.IsFalse(poll.IsError, string.Join("; ", gets.GetErrorListOld()));
                AssertReadings(poll);

                PollExtras extras = gets.ExtrasOld();
                Assert.IsFalse(extras.IsError, string.Join("; ", gets.GetErrorListOld()));
                Assert.AreEqual(700, extras.BatOneCurrent);
                Assert.AreEqual(4900, extras.BatOneCapacity);
                Assert.AreEqual(31, extras.BatOneTemperature);
                Assert.AreEqual(300, extras.BatTwoCurrent);
                Assert.AreEqual(4400, extras.BatTwoCapacity);
                Assert.AreEqual(29, extras.BatTwoTemperature);

                // The older path is expected to keep the whole reply line, including its prefix.
                Assert.AreEqual("Version 9.8.7", gets.AboutOld().FirmwareVersion);

                // the board goes away: the poll ends, and says so
                StopBoard(board);
                // PollOld runs on a task, so a poll that hangs fails the Wait instead of blocking
                // the run.
                System.Threading.Tasks.Task<PollOutput> unplugged = System.Threading.Tasks.Task.Run(gets.PollOld);
                Assert.IsTrue(unplugged.Wait(60000));
                Assert.IsTrue(unplugged.Result.IsError);
            }
            finally
            {
                // StopBoard can run twice here; on a board that has already exited, it returns at
                // once.
                StopBoard(board);
                // The error list is static, so it is emptied to keep later tests from seeing this
                // test's errors.
                FlowController._Errors.FlushErrorList();
            }
        }
    }
}
