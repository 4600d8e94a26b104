/*
 * A console tool that, when started with no arguments, zips log files into timestamped archives in
 * a shared history folder, deletes the originals, and then empties temporary folders. Any argument
 * prints a usage text and exits without touching files. Deletion goes through helpers that catch
 * and report every exception, so one locked file does not stop the run. Listing and zipping have
 * no such guard, so an exception there ends the program before the later steps run.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;

namespace ZipAndClean {
    class Program {
        private static void ZipPaPCLogs() {
            var papcLogPath = @"C:\ProgramData\PaPC";
            var logsPath = @"C:\ProgramData\BRINOTOR\WalkTEMUI\Log\history";
            // The history folder must exist before ZipFile.Open in Create mode can write the
            // archive into it.
            if (!Directory.Exists(logsPath)) Directory.CreateDirectory(logsPath);

            // A missing source folder gives an empty list, so no archive is created.
            string[] files = Directory.Exists(papcLogPath) ? Directory.GetFiles(papcLogPath) : new string[0];
            var logfiles = new List<string>();
            foreach (var file in files) {
                // The prefix test is case-insensitive because the name is lowered first, so
                // "PaPC2_Log_1.txt" matches.
                if (Path.GetFileName(file).ToLower().StartsWith("papc2_log")) logfiles.Add(file);
            }

            if (logfiles.Count > 0) {
                var time = DateTime.UtcNow;
                // The name is built from UTC time as year-month-day-hhmmss, so archives from
                // separate runs differ only down to the second.
                string zipname = "PaPC2Log." + time.Year.ToString("0000") + "-"
                                             + time.Month.ToString("00") + "-"
                                             + time.Day.ToString("00") + "-"
                                             + time.Hour.ToString("00")
                                             + time.Minute.ToString("00")
                                             + time.Second.ToString("00") + ".zip";
                string zipfile = Path.Combine(logsPath, zipname);
                bool anyZipped = false;
                // Leaving this using block closes the archive and finishes the zip file on disk.
                // The originals are deleted only after that.
                using (ZipArchive archive = ZipFile.Open(zipfile, ZipArchiveMode.Create)) {
                    foreach (var file in logfiles) {
                        Console.WriteLine("Add " + file + " to " + zipfile);
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                    // This line is reached only if every entry was added, because an exception
                    // from CreateEntryFromFile leaves the method before the deletes run.
                    anyZipped = true;
                }
                if (anyZipped) {
                    foreach (var file in logfiles) DeleteFile(file);
                }
            }                          
        }

        private static void ZipWalkTEMUIErrorLogs() {
            var walkTEMUILogPath = @"C:\ProgramData\BRINOTOR\WalkTEMUI\Log";
            var logsPath = Path.Combine(walkTEMUILogPath, "history");
            if (!Directory.Exists(logsPath)) Directory.CreateDirectory(logsPath);

            // Only top-level files are listed, so the history subfolder and the zips inside it are
            // never picked up again.
            string[] files = Directory.GetFiles(walkTEMUILogPath);
            var logfiles = new List<string>();
            foreach (var file in files) {
                // Every file except errlog.txt is archived, with the name compared
                // case-insensitively.
                if (Path.GetFileName(file).ToLower() != "errlog.txt") logfiles.Add(file);
            }

            if (logfiles.Count > 0) {
                var time = DateTime.UtcNow;
                string zipname = "ErrLog." + time.Year.ToString("0000") + "-"
                                             + time.Month.ToString("00") + "-"
                                             + time.Day.ToString("00") + "-"
                                             + time.Hour.ToString("00")
                                             + time.Minute.ToString("00")
                                             + time.Second.ToString("00") + ".zip";
                string zipfile = Path.Combine(logsPath, zipname);
                bool anyZipped = false;
                using (ZipArchive archive = ZipFile.Open(zipfile, ZipArchiveMode.Create)) {
                    foreach (var file in logfiles) {
                        Console.WriteLine("Add " + file + " to " + zipfile);
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                    anyZipped = true;
                }
                if (anyZipped) {
                    foreach (var file in logfiles) DeleteFile(file);
                }
            }

        }

        /// <summary>
        /// Each failure is printed and swallowed, so callers move on to the next file.
        /// </summary>
        private static void DeleteFile(string filename) {
            try {
                Console.WriteLine("Delete " + filename);
                File.Delete(filename);
            } catch (Exception) {
                Console.WriteLine("FAILED: Delete of file " + filename);
            }
        }

        static void DeleteDir(DirectoryInfo dir) {
            try {
                Console.WriteLine("Delete folder " + dir.FullName);
                // Passing true deletes the folder together with all of its files and subfolders.
                dir.Delete(true);
            } catch (Exception) {
                Console.WriteLine("FAILED: Delete of folder " + dir.FullName);
            }
        }
        private static void CleanTempFolders() {
            // Only files in this folder whose names start with "powerboard", in any letter case,
            // are removed.
            string[] files = Directory.Exists(@"C:\tmp") ? Directory.GetFiles(@"C:\tmp") : new string[0];
            foreach (var file in files) {
                var filename = Path.GetFileName(file).ToLower();
                if (filename.StartsWith("powerboard")) {
                    DeleteFile(file);
                }
            }
            // The temp folder itself is kept. Only the files and subfolders inside it are deleted.
            DirectoryInfo dir = new DirectoryInfo(@"C:\temp");
            if (!dir.Exists) return;
            foreach (var fi in dir.GetFiles()) {
                Console.WriteLine("file: " + fi.Name);
                DeleteFile(fi.FullName);
            }
            foreach (var di in dir.GetDirectories()) {
                Console.WriteLine("dir: " + di.Name);
                DeleteDir(di);
            }
        }

        static void Main(string[] args) {
            // Any argument at all shows the help text instead of doing the work.
            if (args.Length != 0) {
                Console.WriteLine("ZipAndClean v1.0.0.0");                 
                Console.WriteLine("  Clean C:\\tmp  from powerboard logfiles");
                Console.WriteLine("  Clean all files and subfolders in C:\\temp folder");
                Console.WriteLine("  Zip all files except ErrLog.txt in C:\\ProgramData\\BRINOTOR\\WalkTEMUI\\Log to C:\\ProgramData\\BRINOTOR\\WalkTEMUI\\Log\\history and deletes them");
                Console.WriteLine("  Zip all PaPC2 logfiles in C:\\ProgramData\\PaPC\\ to C:\\ProgramData\\BRINOTOR\\WalkTEMUI\\Log\\history and deletes them");
                return;
            }
            // The error logs are zipped first, then the other logs into the same history folder,
            // and the temp folders are cleaned last.
            ZipWalkTEMUIErrorLogs();
            ZipPaPCLogs();
            CleanTempFolders();
        }
    }
}
