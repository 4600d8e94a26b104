// Stand-in for the WalkTEM power board, a device that can't be had here. It plays the board on a
// pseudo-terminal (posix_openpt, grantpt, unlockpt, ptsname from libc) and links the port name it is
// given (e.g. COM5) in the working folder to it, where SerialPort opens that name as a file.
//   usage: PowerBoard <port name> [key=value ...]
// The readings come from the command line (defaults below): ac, ext (mV), version, and for each battery
// n = 1, 2: batn (present 0/1), vn (mV), in (mA), lvln (%), chgn (charging 0/1), tn (deg C), capn (mAh).
// Commands end in "\n"; each gets a reply framed as "<begin command word>", its lines, "<end>":
//   quiet, quiet 1: "Is now quiet". quiet 0: "No longer quiet", then at once and every second while not
//   quiet the status lines "#PSU: id=0 ac= ext=" and "#BAT: id= T= chg= lvl=% cap= V= I=" per battery.
//   version: "Version x.y.z". adc: "EXTAC: <mV> mV". smbw 0a 01 1000|2000 selects battery one|two;
//   smbr 0b 09|0a reads its voltage|current, smbr 0a 01 the status word (3rd hex digit charging bits,
//   4th connected bits: 1 battery one, 2 battery two), smbr 0a 02 the AC word (5f... with external power);
//   smbs: "Status=0 last read=<the last read value, 4 hex digits>". Anything else: "OK".
// A line "press" on standard input: the board reports "IO: In PBTN=on." and "IO: In PBTN=off." ahead of its
// status lines, however long it stays quiet before them, until it is told to be quiet after it has reported them
// (Poll keeps only its last read of the port, which the first status lines may miss). End of standard input ends it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PowerBoard
{
    static class Program
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc")] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);

        const int ReadWrite = 2, NoControllingTerminal = 0x100;

        static readonly Dictionary<string, string> Readings = new Dictionary<string, string>
        {
            ["ac"] = "1", ["ext"] = "24000", ["version"] = "2.3.1",
            ["bat1"] = "1", ["v1"] = "16200", ["i1"] = "850", ["lvl1"] = "85", ["chg1"] = "1", ["t1"] = "27", ["cap1"] = "5200",
            ["bat2"] = "1", ["v2"] = "15800", ["i2"] = "120", ["lvl2"] = "62", ["chg2"] = "0", ["t2"] = "25", ["cap2"] = "5100",
        };

        static readonly object Lock = new object();
        static int _master;
        static bool _quiet = true;
        static bool _pressed;
        static bool _reported;
        static int _battery = 1;
        static int _lastRead;

        static void Main(string[] args)
        {
            foreach (string[] pair in args.Skip(1).Select(arg => arg.Split('=', 2)))
            {
                Readings[pair[0]] = pair[1];
            }

            _master = posix_openpt(ReadWrite | NoControllingTerminal);
            if (_master < 0 || grantpt(_master) != 0 || unlockpt(_master) != 0)
            {
                throw new IOException("no pseudo-terminal: error " + Marshal.GetLastWin32Error());
            }
            string slave = Marshal.PtrToStringAnsi(ptsname(_master));
            // hold the slave side open, so that reads don't fail while no program has the port open
            int slaveHeld = open(slave, ReadWrite | NoControllingTerminal);
            byte[] termios = new byte[256];
            tcgetattr(slaveHeld, termios);
            cfmakeraw(termios);
            tcsetattr(slaveHeld, 0, termios);

            string link = Path.GetFullPath(args[0]);
            File.Delete(link);
            File.CreateSymbolicLink(link, slave);
            Console.WriteLine("PowerBoard stand-in on " + slave + " as " + link);

            new Thread(Serve) { IsBackground = true }.Start();
            new Thread(StatusEverySecond) { IsBackground = true }.Start();

            string input;
            while ((input = Console.ReadLine()) != null)
            {
                if (input.Trim() == "press")
                {
                    lock (Lock)
                    {
                        _pressed = true;
                        _reported = false;
                    }
                }
            }
            File.Delete(link);
        }

        static void Serve()
        {
            byte[] buffer = new byte[1024];
            StringBuilder received = new StringBuilder();
            while (true)
            {
                nint count = read(_master, buffer, buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(100);
                    continue;
                }
                received.Append(Encoding.ASCII.GetString(buffer, 0, (int)count));
                string text = received.ToString();
                int end;
                while ((end = text.IndexOf('\n')) >= 0)
                {
                    string command = text.Substring(0, end).Trim();
                    text = text.Substring(end + 1);
                    if (command.Length > 0)
                    {
                        Send(Reply(command));
                    }
                }
                received.Clear().Append(text);
            }
        }

        static List<string> Reply(string command)
        {
            string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            List<string> lines = new List<string> { "<begin " + words[0] + ">" };
            lock (Lock)
            {
                switch (command)
                {
                    case "quiet":
                    case "quiet 1":
                        _quiet = true;
                        _pressed = _pressed && !_reported;
                        _reported = false;
                        lines.Add("Is now quiet");
                        break;
                    case "quiet 0":
                        _quiet = false;
                        lines.Add("No longer quiet");
                        lines.Add("<end>");
                        lines.AddRange(StatusLines());
                        return lines;
                    case "version":
                        lines.Add("Version " + Readings["version"]);
                        break;
                    case "adc":
                        lines.Add("EXTAC: " + Readings["ext"] + " mV");
                        break;
                    case "smbw 0a 01 1000":
                    case "smbw 0a 01 2000":
                        _battery = command.EndsWith("1000") ? 1 : 2;
                        lines.Add("OK");
                        break;
                    case "smbr 0b 09":
                    case "smbr 0b 0a":
                        _lastRead = int.Parse(Readings[(command.EndsWith("09") ? "v" : "i") + _battery]);
                        lines.Add("OK");
                        break;
                    case "smbr 0a 01":
                        _lastRead = (Bits("chg") << 4) | Bits("bat");
                        lines.Add("OK");
                        break;
                    case "smbr 0a 02":
                        _lastRead = Readings["ac"] == "1" ? 0x5f00 : 0;
                        lines.Add("OK");
                        break;
                    case "smbs":
                        lines.Add("Status=0 last read=" + (_lastRead & 0xffff).ToString("x4"));
                        break;
                    default:
                        lines.Add("OK");
                        break;
                }
            }
            lines.Add("<end>");
            return lines;
        }

        // one bit a battery: 1 battery one, 2 battery two
        static int Bits(string key)
        {
            return (Readings[key + "1"] == "1" ? 1 : 0) | (Readings[key + "2"] == "1" ? 2 : 0);
        }

        static IEnumerable<string> StatusLines()
        {
            if (_pressed)
            {
                _reported = true;
                yield return "IO: In PBTN=on.";
                yield return "IO: In PBTN=off.";
            }
            yield return "#PSU: id=0 ac=" + Readings["ac"] + " ext=" + Readings["ext"];
            for (int n = 1; n <= 2; n++)
            {
                if (Readings["bat" + n] == "1")
                {
                    yield return "#BAT: id=" + (n - 1) + " T=" + Readings["t" + n] + " chg=" + Readings["chg" + n] + " lvl=" + Readings["lvl" + n]
                        + "% cap=" + Readings["cap" + n] + " V=" + Readings["v" + n] + " I=" + Readings["i" + n];
                }
            }
        }

        static void StatusEverySecond()
        {
            while (true)
            {
                Thread.Sleep(1000);
                List<string> lines;
                lock (Lock)
                {
                    if (_quiet)
                    {
                        continue;
                    }
                    lines = StatusLines().ToList();
                }
                Send(lines);
            }
        }

        // the whole output in one write
        static void Send(List<string> lines)
        {
            lock (Lock)
            {
                byte[] output = Encoding.ASCII.GetBytes(string.Join("", lines.Select(line => line + "\n")));
                write(_master, output, output.Length);
            }
        }
    }
}
