/*
 * Runs a copy of the import-rust-dll-csharp program, with its native rogowski_coil_eval library,
 * in a temporary folder of its own. It feeds the program generated recordings as data/<ohm>.rgs
 * and checks the single value it prints. Expected outputs are: the largest resistor whose
 * recording does not ring, -1 when all ring, -5 with no data, -4 when a recording has a faulty
 * line, and the library version for -v.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace import_rust_dll_csharp_tests
{
    [TestClass]
    public class ProgramTests
    {
        // the stand-in library reads 200 values a recording
        const int Lines = 200;
        /// <summary>
        /// The resistor values that name the recording files, one file each.
        /// </summary>
        static readonly string[] Ohms = { "999", "167", "200", "250", "333", "500" };

        // a copy of the built program with the library beside it, in a folder of its own
        static string NewProgramFolder()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            foreach (string file in new[] { "import-rust-dll-csharp.dll", "import-rust-dll-csharp.runtimeconfig.json", "rogowski_coil_eval.dll" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            }
            return folder;
        }

        // a damped pulse; a ringing one swings back to -30% of its peak
        static void WriteRecording(string folder, string ohm, bool rings)
        {
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            // Each line holds the index, 0.0 and the pulse value. The value is written with "R"
            // and the invariant culture, so the decimal point doesn't depend on locale.
            File.WriteAllLines(Path.Combine(folder, "data", ohm + ".rgs"), Enumerable.Range(0, Lines).Select(i =>
            {
                double value = Math.Exp(-i / 20.0) * (rings ? Math.Cos(i / 10.0) : 1);
                return i + " 0.0 " + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
            }));
        }

        static string Run(string folder, params string[] args)
        {
            // The exit code is not checked: results, error codes included, are read from the
            // printed text.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(folder, "import-rust-dll-csharp.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        [TestMethod]
        public void PrintsTheLargestResistorThatDoesNotRing()
        {
            string folder = NewProgramFolder();
            foreach (string ohm in Ohms)
            {
                // Only 167, 200 and 250 stay damped, so 250 is the largest non-ringing one.
                WriteRecording(folder, ohm, ohm == "999" || ohm == "500" || ohm == "333");
            }

            Assert.AreEqual("250", Run(folder));
        }

        [TestMethod]
        public void PrintsMinusOneWhenEveryRecordingRings()
        {
            string folder = NewProgramFolder();
            foreach (string ohm in Ohms)
            {
                WriteRecording(folder, ohm, true);
            }

            Assert.AreEqual("-1", Run(folder));
        }

        [TestMethod]
        public void PrintsTheErrorCodesOfMissingOrFaultyData()
        {
            string folder = NewProgramFolder();
            // Before any recording is written there is no data folder at all.
            Assert.AreEqual("-5", Run(folder));

            foreach (string ohm in Ohms)
            {
                WriteRecording(folder, ohm, false);
            }
            // A trailing line with two fields instead of three makes 333.rgs faulty.
            File.AppendAllText(Path.Combine(folder, "data", "333.rgs"), "1 2\n");
            Assert.AreEqual("-4", Run(folder));
        }

        [TestMethod]
        public void PrintsTheLibraryVersion()
        {
            Assert.AreEqual("v0.1.0", Run(NewProgramFolder(), "-v"));
        }
    }
}
