/*
 * Feeds Parser hand-built board replies and checks what it extracts. HandleReply must drop frame
 * markers and the board's unprompted lines (IO events, SMBALERT, quiet frames) while raising
 * ButtonPressed and CheckBatteryOut. It must also step a sequence back when the bus reports busy
 * or not started, and throw on an empty reply. StringToData turns one reply line into Parser.Data
 * for a request and battery number.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using PowerBoardWT2;

namespace PowerBoardWT2Tests
{
    [TestClass]
    public class ParserTests
    {
        [TestMethod]
        public void HandleReplyRemovesTheAutomaticMessages()
        {
            Parser parser = new Parser();
            AbstractSequence sequence = new OneStepSequence(Types.Commands.ReadStatus);

            Assert.AreEqual("Status=0 last read=0013", parser.HandleReply(
                new List<string> { "IO: In EXTF=on.", "<begin smbs>", "Status=0 last read=0013", "<end>" }, sequence, Types.Requests.IsCharging, 1));

            Assert.AreEqual("Status=0 last read=0013", parser.HandleReply(
                new List<string> { "IO: In PBTN=on.", "IO: In PBTN=off.", "<begin smbs>", "Status=0 last read=0013", "<end>" }, sequence, Types.Requests.IsCharging, 1));
            // The PBTN lines are removed from the reply but leave ButtonPressed set.
            Assert.IsTrue(parser.ButtonPressed);

            Assert.AreEqual("Status=0 last read=0013", parser.HandleReply(
                new List<string> { "LTC: SMBALERT raised", "<begin smbs>", "Status=0 last read=0013", "IO: In ALERT=on.", "<end>" }, sequence, Types.Requests.IsCharging, 1));
            // An ALERT line, even one after the status line, is dropped and sets CheckBatteryOut.
            Assert.IsTrue(parser.CheckBatteryOut);

            // the quiet frame goes, and the line of the requested battery is picked
            Assert.AreEqual("#BAT: id=1 T=25 chg=0 lvl=62% cap=5100 V=15800 I=120", parser.HandleReply(
                new List<string> { "<begin quiet>", "No longer quiet", "<end>", "#PSU: id=0 ac=1 ext=24000", "#BAT: id=0 T=27 chg=1 lvl=85% cap=5200 V=16200 I=850",
                    "#BAT: id=1 T=25 chg=0 lvl=62% cap=5100 V=15800 I=120" }, sequence, Types.Requests.ChargeLevel, 2));

            // An empty reply raises IOException rather than giving an empty result.
            Assert.ThrowsExactly<IOException>(() => parser.HandleReply(new List<string>(), sequence, Types.Requests.Voltage, 1));

            // automatic messages of two kinds in one reply
            parser = new Parser();
            Assert.AreEqual("Status=0 last read=0013", parser.HandleReply(
                new List<string> { "IO: In EXTF=on.", "IO: In PBTN=on.", "IO: In PBTN=off.", "<begin smbs>", "Status=0 last read=0013", "<end>" }, sequence, Types.Requests.IsCharging, 1));
            Assert.IsTrue(parser.ButtonPressed);
        }

        [TestMethod]
        public void HandleReplyRetriesTheStepWhenTheBusIsBusyOrNotStarted()
        {
            Parser parser = new Parser();
            foreach (string reply in new[] { "SMBUS busy", "SMBUS transfer not started" })
            {
                TwoStepSequence sequence = new TwoStepSequence(Types.Commands.PrepareReadIsConnected, Types.Commands.ReadStatus);
                // Two Execute calls run both steps, so the sequence starts out completed.
                sequence.Execute(1);
                sequence.Execute(1);
                Assert.IsTrue(sequence.CompletedExecution);

                parser.HandleReply(new List<string> { "<begin smbs>", reply, "<end>" }, sequence, Types.Requests.IsConnected, 1);

                Assert.IsFalse(sequence.CompletedExecution, reply);
                // The reply sets the sequence back to stage 1, so the next Execute repeats the
                // second step, ReadStatus, rather than the first.
                Assert.AreEqual(1, sequence.Stage, reply);
                Assert.AreEqual(Types.Commands.ReadStatus, sequence.Execute(1), reply);
            }
        }

        [TestMethod]
        public void StringToDataConvertsHexStatusBitsAndStatusLines()
        {
            Parser parser = new Parser();
            // Runs StringToData and returns the Data it leaves on the parser.
            object Data(string reply, Types.Requests request, int iBat)
            {
                parser.StringToData(reply, request, iBat);
                return parser.Data;
            }

            // The last-read field is hex: 30d4 gives 12500 and 0352 gives 850.
            Assert.AreEqual(12500, Data("Status=0 last read=30d4", Types.Requests.Voltage, 1));
            Assert.AreEqual(850, Data("Status=1 last read=0352", Types.Requests.Current, 2));

            // 3rd hex digit: charging bits, 4th: connected bits (1 battery one, 2 battery two)
            Assert.AreEqual(true, Data("Status=0 last read=0013", Types.Requests.IsCharging, 1));
            Assert.AreEqual(false, Data("Status=0 last read=0013", Types.Requests.IsCharging, 2));
            Assert.AreEqual(true, Data("Status=0 last read=0032", Types.Requests.IsCharging, 2));
            Assert.AreEqual(true, Data("Status=0 last read=0013", Types.Requests.IsConnected, 2));
            Assert.AreEqual(false, Data("Status=0 last read=0011", Types.Requests.IsConnected, 2));
            // Board-level requests are passed battery number 3 here. 5f00 counts as AC present and
            // 1f00 does not.
            Assert.AreEqual(true, Data("Status=0 last read=5f00", Types.Requests.ACPresent, 3));
            Assert.AreEqual(false, Data("Status=0 last read=1f00", Types.Requests.ACPresent, 3));

            Assert.AreEqual(24000, Data("EXTAC: 24000 mV", Types.Requests.ACVoltage, 3));
            const string battery = "#BAT: id=0 T=27 chg=1 lvl=85% cap=5200 V=16200 I=850";
            // ChargeLevel, Temperature and Capacity come from the lvl (without its %), T and cap
            // fields of a #BAT line.
            Assert.AreEqual(85, Data(battery, Types.Requests.ChargeLevel, 1));
            Assert.AreEqual(27, Data(battery, Types.Requests.Temperature, 1));
            Assert.AreEqual(5200, Data(battery, Types.Requests.Capacity, 1));
            // A line lacking the requested field yields -9999.
            Assert.AreEqual(-9999, Data("#PSU: id=0 ac=1 ext=24000", Types.Requests.Capacity, 1));
        }
    }
}
