/*
 * Exposes a COM object that talks to a power board over a serial port and returns button,
 * external-power, battery and firmware data in Poll* and About result objects. There are two setup
 * paths, and they share one _initialized flag. Initialize opens an Exchange, which Poll, About and
 * Power use. InitializeRaw builds a FlowController, which the request-based *Old methods,
 * JustListen and the private helpers use. Poll latches a power-button flag that Power later reads
 * and clears, so a press can only be reported after a Poll has seen it.
 */
using System;
using System.Runtime.InteropServices;

namespace PowerBoardWT2
{
    /// <summary>
    /// ClassInterfaceType.None means no class interface is generated, so COM clients reach these
    /// members only through IACollOfGets.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("8E350F3E-3332-417F-A758-59DEC354F4E7")]
    [ComVisible(true)]
    public class ACollOfGets : IACollOfGets
    {
        /// <summary>
        /// Null until Initialize runs. About and Poll call Send on it, so calling them first
        /// dereferences null; Poll turns that into IsError, while About lets the exception escape.
        /// </summary>
        private Exchange _oExchange;
        /// <summary>
        /// Assigned only by InitializeRaw. The private request helpers, JustListen, PowerOld and
        /// GetErrorListOld all go through it, so they need InitializeRaw to have run.
        /// </summary>
        public FlowController _oFlowController;
        public ACollOfGets()
        {
            _oExchange = null;
        }
        /// <summary>
        /// Runs at most once per instance. It opens the Exchange with fAsync false, sends "quiet
        /// 1", waits, and reads the collected replies, then discards them. It returns true whether
        /// or not the port opened; open failures land in FlowController._Errors instead. Because
        /// _initialized is shared with InitializeRaw, calling one after the other does nothing.
        /// </summary>
        public bool Initialize(String portName)
        {
            if (!_initialized)
            {
                Common.DebugLog("Initalizing " + portName);
                _sPortName = portName;
                _oExchange = new Exchange(portName, false);
                _oExchange.Send("quiet 1");
                // Send already sleeps 1000 ms after writing; this extra 500 ms gives the receive
                // handler time to store the reply before it is fetched.
                System.Threading.Thread.Sleep(500);
                _oExchange.GetReceivedAsync();
                _initialized = true;
            }
            return true;
        }

        /// <summary>
        /// Alternative setup that builds a FlowController on the port and returns false if it
        /// reports an error. _initialized is set even on failure, so a second call returns true
        /// without retrying.
        /// </summary>
        public bool InitializeRaw(String portName)
        {
            if (_initialized)
                return true;

            Common.DebugLog("Initalizing " + portName);
            _sPortName = portName;
            _oFlowController = new FlowController(portName);
            _initialized = true;
            if (_oFlowController.IsError())
                Common.DebugLog("Initalizing FAILED for " + portName);
            else
                Common.DebugLog("Initalizing SUCCESS for " + portName);
            return (!_oFlowController.IsError());
        }

        /// <summary>
        /// The unboxing cast throws if RequestReadOnly returns anything other than a boxed bool.
        /// </summary>
        public bool JustListen()
        {
            return (Boolean)_oFlowController.RequestReadOnly();
        }


        /// <summary>
        /// Each helper below issues one FlowController request, some with a battery index (PollOld
        /// and ExtrasOld pass 1 or 2), and unboxes the object result. A null or differently typed
        /// result makes the cast throw.
        /// </summary>
        private int Current(int iBat)
        {
            return (int)_oFlowController.Request(Types.Requests.Current, iBat);
        }

        private int Voltage(int iBat)
        {
            return (int)_oFlowController.Request(Types.Requests.Voltage, iBat);
        }

        private int ChargeLevel(int iBat)
        {
            return (int)_oFlowController.Request(Types.Requests.ChargeLevel, iBat);
        }

        private int ExternalVoltage()
        {
            return (int)_oFlowController.Request(Types.Requests.ACVoltage);
        }

        private bool IsCharging(int iBat)
        {
            return (bool)_oFlowController.Request(Types.Requests.IsCharging, iBat);
        }

        private bool IsExternalPower()
        {
            return (bool)_oFlowController.Request(Types.Requests.ACPresent);
        }

        private int Temperature(int iBat)
        {
            return (int)_oFlowController.Request(Types.Requests.Temperature, iBat);
        }

        private int Capacity(int iBat)
        {
            return (int)_oFlowController.Request(Types.Requests.Capacity, iBat);
        }

        private bool IsBatteryConnected(int iBat)
        {
            Common.DebugLog("IsBatteryConnected Calling  _oFlowController.Request");
            return (bool)_oFlowController.Request(Types.Requests.IsConnected, iBat);
        }

        /// <summary>
        /// Read-and-clear on the Exchange's flag, so one press is reported once.
        /// </summary>
        private bool IsPowerButtonPressed()
        {
            Boolean pressed =  _oFlowController.Exchange.ButtonPressed;
            _oFlowController.Exchange.ButtonPressed = false;
            return pressed;
        }

        /// <summary>
        /// Same read-and-clear, but on the Parser's flag. PowerOld reads this one while a poll
        /// runs, because Exchange's async handler skips its button check when PollRunning is set.
        /// </summary>
        private bool IsPowerButtonPressedWhilePoll()
        {
            Boolean pressed = _oFlowController.Parser.ButtonPressed;
            _oFlowController.Parser.ButtonPressed = false;
            return pressed;
        }

        /// <summary>
        /// Reports the button flag latched by the last Poll and clears it; no hardware is queried
        /// and IsError is always false. Example: Poll sees a PBTN line, so the first Power returns
        /// true and a second returns false until another Poll sees one.
        /// </summary>
        public PollPower Power()
        {
            PollPower pr = new PollPower();
            pr.IsPowerButtonPressed = false;
            pr.IsError = false;

            if (_pPowerButtonPressed)
            {
                pr.IsPowerButtonPressed = true;
                _pPowerButtonPressed = false;
            }

            return pr;
        }

        /// <summary>
        /// Picks the flag source by FlowController.PollRunning and takes IsError from the shared
        /// static error list, which keeps growing until something flushes it.
        /// </summary>
        public PollPower PowerOld()
        {
            PollPower pr = new PollPower();

            if (FlowController.PollRunning)
            {
                pr.IsPowerButtonPressed = IsPowerButtonPressedWhilePoll();
            }
            else
            {
                pr.IsPowerButtonPressed = IsPowerButtonPressed();
            }
            pr.IsError = FlowController._Errors.IsError();

            return pr;
        }

        private String _sPortName;
        private Boolean _initialized = false;

        /// <summary>
        /// Returns the executing assembly's version plus the firmware version taken from the
        /// board's reply to "version". IsError starts true and is cleared only when a line starting
        /// with "Version " is found; if none is found, FirmwareVersion stays empty.
        /// </summary>
        public PollAbout About()
        {
            string dllVersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            PollAbout pr = new PollAbout();
            pr.DLLVersion = dllVersionNumber;
            pr.FirmwareVersion = "";
            pr.IsError = true;

            _oExchange.Send("version");
            // Send sleeps 1000 ms itself, so about two seconds pass before the stored lines are
            // fetched.
            System.Threading.Thread.Sleep(1000);
            var replyList = _oExchange.GetReceivedAsync();

            // If several lines match, the last one wins. Replace removes every occurrence of
            // "Version ", not only the leading one.
            foreach (string str in replyList)
            {
                if (str.StartsWith("Version "))
                {
                    string firmwareString = str.Replace("Version ", "");
                    pr.FirmwareVersion = firmwareString;
                    pr.IsError = false;
                }
            }

            return pr;
        }

        /// <summary>
        /// Marks PollRunning around a single Version request and takes IsError from the shared
        /// error list, which it does not flush first.
        /// </summary>
        public PollAbout AboutOld()
        {
            FlowController.PollRunning = true;
            string dllVersionNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string firmwareVersion = (string)_oFlowController.Request(Types.Requests.Version);
            PollAbout pr = new PollAbout();

            pr.DLLVersion = dllVersionNumber;
            pr.FirmwareVersion = firmwareVersion;
            pr.IsError = FlowController._Errors.IsError();
            FlowController.PollRunning = false;
            return pr;
        }

        /// <summary>
        /// Set by Poll when a PBTN line appears, and consumed by Power.
        /// </summary>
        private bool _pPowerButtonPressed = false;
        /// <summary>
        /// These three hold the most recent PSU and battery lines; each is reused for at most one
        /// poll in which that line is missing.
        /// </summary>
        private String _lastPSU = "";
        private String _lastBAT0 = "";
        private String _lastBAT1 = "";

        /// <summary>
        /// Parses one batch of board output. It sends "quiet 0", waits, scans the lines the receive
        /// handler stored, fills PollOutput from the #PSU and #BAT lines, then sends "quiet 1".
        /// Fields with no usable line keep their defaults. A parse error in one line is logged and
        /// skipped; any other exception sets IsError. Each run takes at least 3.5 seconds: two 1000
        /// ms sleeps inside Send, plus the 1000 ms and 500 ms waits here.
        /// </summary>
        public PollOutput Poll()
        {
            PollOutput pr = new PollOutput();

            try
            {
                String psuLine = "";
                String batOneLine = "";
                String batTwoLine = "";

                _oExchange.Send("quiet 0");
                System.Threading.Thread.Sleep(1000);
                var replyList = _oExchange.GetReceivedAsync();

                // Lines are matched by prefix, and a later matching line in the same batch
                // overwrites an earlier one.
                foreach (String str in replyList)
                {
                    // Both the on and the off line latch the flag, so either transition counts as
                    // a press for Power.
                    if (str.StartsWith("IO: In PBTN=on.") || str.StartsWith("IO: In PBTN=off."))
                        _pPowerButtonPressed = true;
                    if (str.StartsWith("#PSU")) 
                        psuLine = str;
                    if (str.StartsWith("#BAT: id=0")) 
                        batOneLine = str;
                    if (str.StartsWith("#BAT: id=1")) 
                        batTwoLine = str;
                }

                // Fallback for a missed line: reuse the cached line, but clear the cache. Example:
                // poll 1 sees #PSU and caches it; poll 2 sees none and reports the cached values;
                // poll 3 sees none and reports defaults.
                if (psuLine == "")
                {
                    psuLine = _lastPSU;
                    _lastPSU = "";
                }
                else
                {
                    _lastPSU = psuLine;
                }
                if (batOneLine == "")
                {
                    batOneLine = _lastBAT0;
                    _lastBAT0 = "";
                }
                else
                {
                    _lastBAT0 = batOneLine;
                }
                if (batTwoLine == "")
                {
                    batTwoLine = _lastBAT1;
                    _lastBAT1 = "";
                }
                else 
                {
                    _lastBAT1 = batTwoLine;
                }

                if (psuLine != "")
                {
                    // Fields are space-separated tokens at fixed positions. Token 2, minus its
                    // first 3 characters, must equal "1" for external power. Token 3, minus its
                    // first 4 characters, is parsed as the voltage. A short line or a non-numeric
                    // value throws into the catch below, and fields set before the throw keep
                    // their values.
                    string[] lsplit = psuLine.Split(" ".ToCharArray());
                    try
                    {
                        pr.IsExternalPower = lsplit[2].Substring(3) == "1";
                        pr.ExternalVoltage = Convert.ToInt32(lsplit[3].Substring(4));
                    }
                    catch (Exception ex)
                    {
                        Common.DebugLogDetailed("Exc(): " + ex.ToString());
                    }
                }
                if (batOneLine != "")
                {
                    try
                    {
                        // Set before parsing, so the battery counts as connected whenever its line
                        // was seen, even if the fields below fail to parse.
                        pr.IsBatOneConnected = true;
                        string[] lsplit = batOneLine.Split(" ".ToCharArray());
                        // Token 6 minus 2 characters is the voltage. Token 4 minus 4 characters,
                        // with "%" removed, is the charge level. Token 3 minus 4 characters equal
                        // to "1" means charging. Example with a made-up token "abcd57%":
                        // Substring(4) gives "57%", and Replace gives "57".
                        pr.BatOneVoltage = Convert.ToInt32(lsplit[6].Substring(2));
                        pr.BatOneChargeLevel = Convert.ToInt32(lsplit[4].Substring(4).Replace("%", ""));
                        pr.IsBatOneCharging = lsplit[3].Substring(4) == "1";
                    }
                    catch (Exception ex)
                    {
                        Common.DebugLogDetailed("Exc(): " + ex.ToString());
                    }
                }
                if (batTwoLine != "")
                {
                    try
                    {
                        // Same token layout and rules as battery one, applied to the id=1 line.
                        pr.IsBatTwoConnected = true;
                        string[] lsplit = batTwoLine.Split(" ".ToCharArray()); 
                        pr.BatTwoVoltage = Convert.ToInt32(lsplit[6].Substring(2));
                        pr.BatTwoChargeLevel = Convert.ToInt32(lsplit[4].Substring(4).Replace("%", ""));
                        pr.IsBatTwoCharging = lsplit[3].Substring(4) == "1";
                    }
                    catch (Exception ex)
                    {
                        Common.DebugLogDetailed("Exc(): " + ex.ToString());
                    }
                }

                // The lines fetched after "quiet 1" are only counted in the log.
                _oExchange.Send("quiet 1");
                System.Threading.Thread.Sleep(500);
                replyList = _oExchange.GetReceivedAsync();
                Common.DebugLogDetailed("replyList count " + replyList.Count.ToString());
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-line parsing, such as a null _oExchange before
                // Initialize; values parsed so far are still returned.
                Common.DebugLogDetailed("Outer Exc(): " + ex.ToString());
                pr.IsError = true;
            }

            return pr;
        }

        /// <summary>
        /// Request-by-request variant that uses FlowController. It marks PollRunning so Exchange's
        /// async handler skips its own read, flushes the shared error list so IsError reflects only
        /// this poll, and waits a second before the first request. Batteries are addressed as 1 and
        /// 2 here, whereas Poll matches id=0 and id=1 lines.
        /// </summary>
        public PollOutput PollOld()
        {
            FlowController.PollRunning = true;
            FlowController._Errors.FlushErrorList();
            System.Threading.Thread.Sleep(1000);
            PollOutput pr = new PollOutput();

            Common.DebugLog("Checking ExternalPower");
            pr.IsExternalPower = IsExternalPower();

            Common.DebugLog("Checking ExternalVoltage");
            pr.ExternalVoltage = ExternalVoltage();

            Common.DebugLog("Checking ChargeLevel");
            pr.BatOneChargeLevel = ChargeLevel(1);

            Common.DebugLog("Checking Voltage");
            pr.BatOneVoltage = Voltage(1);

            Common.DebugLog("Checking IsCharging");
            pr.IsBatOneCharging = IsCharging(1);

            Common.DebugLog("Checking IsBatteryConnected");
            pr.IsBatOneConnected = IsBatteryConnected(1);
            Common.DebugLog("Checking ChargeLevel2");
            pr.BatTwoChargeLevel = ChargeLevel(2);

            Common.DebugLog("Checking Voltage 2");
            pr.BatTwoVoltage = Voltage(2);

            Common.DebugLog("Checking IsCharging 2");
            pr.IsBatTwoCharging = IsCharging(2);

            Common.DebugLog("Checking IsBatteryConnected 2");
            pr.IsBatTwoConnected = IsBatteryConnected(2);
            // True if any request in this poll added an error, since the list was flushed at the
            // start.
            pr.IsError = FlowController._Errors.IsError();

            FlowController.PollRunning = false;
            Common.DebugLog("Poll():   ExternalVoltage: " + pr.ExternalVoltage + "  IsExternalPower: "
                + pr.IsExternalPower + "  BatOneChargeLevel: " + pr.BatOneChargeLevel + "  BatOneVoltage: "
                + pr.BatOneVoltage + "  IsBatOneCharging: " + pr.IsBatOneCharging + "  IsBatOneConnected: "
                + pr.IsBatOneConnected + "  BatTwoChargeLevel: " + pr.BatTwoChargeLevel + "  BatTwoVoltage: "
                + pr.BatTwoVoltage + "  IsBatTwoCharging: " + pr.IsBatTwoCharging + "  IsBatTwoConnected: "
                + pr.IsBatTwoConnected + ".");
            return pr;
        }

        /// <summary>
        /// Returns a PollExtras with default values and sends nothing to the board.
        /// </summary>
        public PollExtras Extras()
        {
            return new PollExtras();
        }

        /// <summary>
        /// Reads capacity, current and temperature for batteries 1 and 2, with the same PollRunning
        /// marking and error flushing as PollOld, plus pauses between some requests.
        /// </summary>
        public PollExtras ExtrasOld()
        {
            FlowController.PollRunning = true;
            FlowController._Errors.FlushErrorList();
            System.Threading.Thread.Sleep(1000);
            PollExtras pr = new PollExtras();

            Common.DebugLog("Checking Capacity(1)");
            pr.BatOneCapacity = Capacity(1);
            System.Threading.Thread.Sleep(500);

            Common.DebugLog("Checking Current(1)");
            pr.BatOneCurrent = Current(1);

            Common.DebugLog("Checking Temperature(1)");
            pr.BatOneTemperature = Temperature(1);
            System.Threading.Thread.Sleep(1000);

            Common.DebugLog("Checking Capacity(2)");
            pr.BatTwoCapacity = Capacity(2);
            System.Threading.Thread.Sleep(500);

            Common.DebugLog("Checking Current(2)");
            pr.BatTwoCurrent = Current(2);

            Common.DebugLog("Checking Temperature(1)");
            pr.BatTwoTemperature = Temperature(2);
            pr.IsError = FlowController._Errors.IsError();

            FlowController.PollRunning = false;
            return pr;
        }

        /// <summary>
        /// Always returns an empty array; the collected errors are reachable through
        /// GetErrorListOld.
        /// </summary>
        public string[] GetErrorList()
        {
            string[] emptyArray = new string[0];
            return emptyArray;
        }

        /// <summary>
        /// Needs InitializeRaw to have set _oFlowController.
        /// </summary>
        public string[] GetErrorListOld()
        {
            return _oFlowController.GetErrorList();
        }
    }
}
