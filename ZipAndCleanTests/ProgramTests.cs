/*
 * Runs the ZipAndClean program through dotnet in a fresh temporary working folder, filled with log
 * and temp files under the program's folder names, then checks what was zipped, deleted and kept.
 * Without arguments, logs other than ErrLog.txt are expected in one ErrLog.*.zip in the log's
 * history folder and PaPC2 logs in one PaPC2Log.*.zip. The powerboard logs in the tmp folder are
 * expected deleted and the temp folder emptied. Missing PaPC and tmp folders must not stop the
 * run, and an argument must only print help.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace ZipAndCleanTests
{
    [TestClass]
    public class ProgramTests
    {
        // the program's own paths: off Windows each is a folder of that name in the working folder
        const string LogFolder = @"C:\ProgramData\BRINOTOR\WalkTEMUI\Log";
        const string PaPCFolder = @"C:\ProgramData\PaPC";
        const string PaPCHistoryFolder = @"C:\ProgramData\BRINOTOR\WalkTEMUI\Log\history";
        const string TmpFolder = @"C:\tmp";
        const string TempFolder = @"C:\temp";

        static string NewWorkingFolder()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // ErrLog.txt, settings.ini and keep.txt are the files expected to survive; the rest
            // are to be zipped or deleted.
            Write(folder, LogFolder, "ErrLog.txt", "log.1.txt", "warmup.log");
            // The mixed-case papc2_LOG_2.txt is expected to be zipped too, so name matching must
            // ignore case.
            Write(folder, PaPCFolder, "PaPC2_log_1.txt", "papc2_LOG_2.txt", "settings.ini");
            Write(folder, TmpFolder, "powerboard.log", "powerboard_detailed.log", "keep.txt");
            // A subfolder under the temp folder checks that emptying it removes folders as well as
            // files.
            Write(folder, Path.Combine(TempFolder, "sub"), "inner.txt");
            Write(folder, TempFolder, "scratch.txt");
            return folder;
        }

        static void Write(string workingFolder, string folder, params string[] files)
        {
            Directory.CreateDirectory(Path.Combine(workingFolder, folder));
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(workingFolder, folder, file), file);
            }
        }

        static string Run(string workingFolder, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = workingFolder };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ZipAndClean.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(start);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A nonzero exit code fails with the program's output as the message.
            Assert.AreEqual(0, process.ExitCode, output);
            return output;
        }

        static string[] Names(string workingFolder, string folder)
        {
            // Ordinal ordering keeps the expected arrays independent of culture. Upper case sorts
            // before lower case, so PaPC2_log_1.txt comes before papc2_LOG_2.txt.
            return Directory.GetFileSystemEntries(Path.Combine(workingFolder, folder)).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        static string[] ZipEntries(string workingFolder, string folder, string pattern)
        {
            // Single requires exactly one archive matching the pattern in that folder.
            string zip = Directory.GetFiles(Path.Combine(workingFolder, folder), pattern).Single();
            using ZipArchive archive = ZipFile.OpenRead(zip);
            return archive.Entries.Select(entry => entry.FullName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        [TestMethod]
        public void ZipsTheLogsAndCleansTheTempFolders()
        {
            string folder = NewWorkingFolder();

            Run(folder);

            CollectionAssert.AreEqual(new[] { "log.1.txt", "warmup.log" }, ZipEntries(folder, Path.Combine(LogFolder, "history"), "ErrLog.*.zip"));
            CollectionAssert.AreEqual(new[] { "PaPC2_log_1.txt", "papc2_LOG_2.txt" }, ZipEntries(folder, PaPCHistoryFolder, "PaPC2Log.*.zip"));
            // The zipped logs are removed, leaving ErrLog.txt and the history folder.
            CollectionAssert.AreEqual(new[] { "ErrLog.txt", "history" }, Names(folder, LogFolder));
            CollectionAssert.AreEqual(new[] { "settings.ini" }, Names(folder, PaPCFolder));
            CollectionAssert.AreEqual(new[] { "keep.txt" }, Names(folder, TmpFolder));
            // The temp folder itself stays; only its contents go.
            CollectionAssert.AreEqual(Array.Empty<string>(), Names(folder, TempFolder));
        }

        [TestMethod]
        public void MissingPaPCAndTmpFoldersAreSkipped()
        {
            string folder = NewWorkingFolder();
            // Recursive delete removes the folders together with their files.
            Directory.Delete(Path.Combine(folder, PaPCFolder), true);
            Directory.Delete(Path.Combine(folder, TmpFolder), true);

            Run(folder);

            CollectionAssert.AreEqual(new[] { "ErrLog.txt", "history" }, Names(folder, LogFolder));
            CollectionAssert.AreEqual(Array.Empty<string>(), Names(folder, TempFolder));
        }

        [TestMethod]
        public void AnyArgumentPrintsTheHelpAndChangesNothing()
        {
            string folder = NewWorkingFolder();

            string output = Run(folder, "-h");

            // The help text starts with the program name and its version.
            StringAssert.StartsWith(output, "ZipAndClean v1.0.0.0");
            CollectionAssert.AreEqual(new[] { "ErrLog.txt", "log.1.txt", "warmup.log" }, Names(folder, LogFolder));
            CollectionAssert.AreEqual(new[] { "PaPC2_log_1.txt", "papc2_LOG_2.txt", "settings.ini" }, Names(folder, PaPCFolder));
            CollectionAssert.AreEqual(new[] { "keep.txt", "powerboard.log", "powerboard_detailed.log" }, Names(folder, TmpFolder));
            CollectionAssert.AreEqual(new[] { "scratch.txt", "sub" }, Names(folder, TempFolder));
        }
    }
}
