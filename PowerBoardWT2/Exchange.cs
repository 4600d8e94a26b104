/*
 * Wraps a serial port at 38400 baud for line-based exchange with the board. Send writes a command
 * after clearing both buffers. A DataReceived handler waits for the Received flag, reads all
 * available lines and stores them in _listString, which GetReceivedAsync copies for callers.
 * Failures are logged, added to the shared FlowController._Errors list, and answered by
 * ReinitializePort, which reopens the port at most once per 10 seconds. While the port is marked
 * closed, Send and the read methods try to reopen instead of doing their work.
 */
using System.IO.Ports;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;

namespace PowerBoardWT2
{
    class Exchange
    {
        private SerialPort _oSerialPort;
        internal SerialPort Port
        {
            set { _oSerialPort = value; }
            get { return _oSerialPort; }
        }
        private string _portName;

        private Parser _oParser;
        internal Parser Parser
        {
            set { _oParser = value; }
            get { return _oParser; }
        }

        private int _baudRate = 38400;

        private int _writeTimeout = 2000;
        /// <summary>
        /// Upper bound in ms for CheckReceived's wait, which runs in 100 ms steps, so at most 50
        /// sleeps.
        /// </summary>
        private int _replyTimeout = 5000;
        /// <summary>
        /// Selects which DataReceived handler is attached. ACollOfGets passes false, which selects
        /// SerialPort_DataReceivedVeryAsync.
        /// </summary>
        private bool _asyncReceiveData = false;

        /// <summary>
        /// False until an open succeeds, and cleared during ReinitializePort. Send,
        /// GetReceivedAsync and ReadFromPort check it before touching the port.
        /// </summary>
        private bool _portOpen = false;
        private bool _bReceived = false;
        internal bool Received
        {
            set { _bReceived = value; }
            get { return _bReceived; }
        }

        private bool _bPowerButtonPressed = false;
        internal bool ButtonPressed
        {
            set { _bPowerButtonPressed = value; }
            get { return _bPowerButtonPressed; }
        }
        /// <summary>
        /// The Parser is created before the port is opened, so CommandsToString still works if
        /// opening fails.
        /// </summary>
        internal Exchange(string portName, bool fAsync)
        {
            Parser = new Parser();
            InitializePort(portName, fAsync);
        }

        /// <summary>
        /// Open failures are caught, logged and recorded, leaving _portOpen false. _lastReset is
        /// updated only on success, so after a failed open the construction time from the field
        /// initializer throttles recovery: no reopen happens until 10 seconds after construction.
        /// </summary>
        internal void InitializePort(string portName, bool fAsync)
        {
            try
            {
                _portName = portName;
                _asyncReceiveData = fAsync;

                Port = new SerialPort
                {
                    PortName = _portName,
                    BaudRate = _baudRate,
                    WriteTimeout = _writeTimeout
                };

                Port.Open();

                if (_asyncReceiveData)
                    Port.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceivedAsync);
                else
                    Port.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceivedVeryAsync);

                _lastReset = System.DateTime.UtcNow;
                _portOpen = true;

            }
            catch (System.IO.IOException ioex)
            {             
                Common.DebugLogDetailed("Exchange.InitializePort(): IOException " + ioex.ToString());
                FlowController._Errors.AddToList(ioex.Message);
            }
            catch (System.UnauthorizedAccessException unex)
            {              
                Common.DebugLogDetailed("Exchange.InitializePort(): UnauthorizedAccessException " + unex.ToString());
                FlowController._Errors.AddToList(unex.Message);
            }
            catch (System.Exception ex)
            {           
                Common.DebugLogDetailed("Exchange.InitializePort(): Exception " + ex.ToString());
                FlowController._Errors.AddToList(ex.Message);
            }

        }

        /// <summary>
        /// Marks data present and reads it into _listString on the port's event thread, regardless
        /// of PollRunning.
        /// </summary>
        private void SerialPort_DataReceivedVeryAsync(object sender, SerialDataReceivedEventArgs e)
        {
            Received = true;
            CheckReceived();
        }

        /// <summary>
        /// Skips reading while FlowController.PollRunning is set; otherwise it reads and latches
        /// ButtonPressed. List.Contains needs an exact whole-line match, unlike Poll's prefix test.
        /// </summary>
        private void SerialPort_DataReceivedAsync(object sender, SerialDataReceivedEventArgs e)
        {
            Received = true;
            if (!FlowController.PollRunning)
            {
                List<string> replyList = CheckReceived();
                if (replyList.Contains("IO: In PBTN=on.") || replyList.Contains("IO: In PBTN=off."))
                {
                    Common.DebugLogDetailed("Exchange.SerialPort_DataReceivedAsync(): ButtonPressed=true");
                    ButtonPressed = true;
                }
            }
        }


        /// <summary>
        /// Discards pending input and output before writing, so unread replies to earlier commands
        /// are lost, then waits a second for the reply. If the port is marked closed, it tries to
        /// reopen and the command is not written in this call. A write exception triggers a reopen
        /// attempt.
        /// </summary>
        internal void Send(string command)
        {
            try
            {
                if (_portOpen)
                {
                    Common.DebugLogDetailed("Exchange.Send(): Sending to port " + command);
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                    Port.Write(command + "\n");
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    Common.DebugLogDetailed("Exchange.Send(): ReinitializePort()");
                    ReinitializePort();
                    System.Threading.Thread.Sleep(1000);
                }
            }
            catch (System.Exception ex)
            {
                if (_portOpen)
                {            
                    Common.DebugLogDetailed("Unexpected EXCEPTION IN Exchange.Send(command): " + ex.ToString());
                    ReinitializePort();
                }
            }
        }

        /// <summary>
        /// Sends the Parser's text for a command enum. It waits 800 ms only after PrepareBatOne,
        /// PrepareBatTwo and ACPresent, and records an error when the port is closed or a write
        /// fails.
        /// </summary>
        internal void Send(Types.Commands commands)
        {
            try
            {
                if (_portOpen)
                {
                    Common.DebugLogDetailed("Exchange.Send(commands): Sending to port " + Parser.CommandsToString(commands));
                    Port.DiscardInBuffer();
                    Port.DiscardOutBuffer();
                    Port.Write(Parser.CommandsToString(commands) + "\n");
                    if (commands == Types.Commands.PrepareBatOne ||
                        commands == Types.Commands.PrepareBatTwo ||
                        commands == Types.Commands.ACPresent)
                    {                
                        Common.DebugLogDetailed("Exchange.Send(commands): Thread Sleep 800 due to  " + Parser.CommandsToString(commands));
                        System.Threading.Thread.Sleep(800);
                    }
                }
                else
                {
                    Common.DebugLogDetailed("Exchange.Send(commands): ReinitializePort()");
                    ReinitializePort();
                    System.Threading.Thread.Sleep(1000);
                    FlowController._Errors.AddToList("The port " + _portName + " was closed, " + Parser.CommandsToString(commands) + " was not sent.");
                }
            }
            catch (System.Exception ex)
            {
                if (_portOpen)
                { 
                    ReinitializePort();
                    Common.DebugLogDetailed("Unexpected EXCEPTION IN Exchange.Send(commands): " + ex.ToString());
                }
                FlowController._Errors.AddToList(ex.Message);
            }
        }
 
        /// <summary>
        /// Returns a copy of the lines the receive handler last stored, without waiting and without
        /// clearing them, so a second call with no new data returns the same lines. When the port
        /// is closed, it tries to reopen and returns an empty list.
        /// </summary>
        internal List<string> GetReceivedAsync()
        {
            Common.DebugLogDetailed("Exchange.GetReceivedAsync():");
            List<string> _strList = new List<string>();
            if (_portOpen) 
            { 
                if (_listString != null)
                {
                    foreach (string item in _listString)
                        _strList.Add(item);
                }
                Common.DebugLogDetailed("Exchange.GetReceivedAsync(): count=" + _strList.Count.ToString());
            }
            else
            {
                Common.DebugLogDetailed("Exchange.GetReceivedAsync(): ReinitializePort()");
                ReinitializePort();
            }
            return _strList;

        }

        /// <summary>
        /// Replaced wholesale by each CheckReceived, so it holds only the most recent batch.
        /// </summary>
        private List<string> _listString = new List<string>();


        /// <summary>
        /// Blocking read: runs CheckReceived on a task, waits for it, then resets Received so the
        /// next call waits for new data.
        /// </summary>
        internal List<string> GetReceived()
        {
            Common.DebugLogDetailed("Exchange.GetReceived():");
            Task<List<string>> t1 = new Task<List<string>>(CheckReceived);
            t1.Start();         
            t1.Wait();
            Received = false;
            return t1.Result;
        }

        /// <summary>
        /// Waits in 100 ms steps until Received is set or about 5000 ms pass, then reads whatever
        /// is buffered. On timeout it still reads, so the result may be empty.
        /// </summary>
        private List<string> CheckReceived()
        {
            for (int waited = 0; !Received && waited < _replyTimeout; waited += 100)
            {
                Thread.Sleep(100);
            }
            _listString = ReadFromPort();
            return _listString;
        }

        /// <summary>
        /// Reads whole lines while bytes are pending. If the last line contains "&lt;begin", the
        /// loop keeps polling even with nothing buffered, until another line arrives. Any exception
        /// discards what was read, tries a reopen, records the error and stops.
        /// </summary>
        private List<string> ReadFromPort()
        {
            List<string> list = new List<string>();
            int bytesFromPort = 1;
            string line = "";
            if (_portOpen)
            {
                while (bytesFromPort != 0 || line.Contains("<begin"))
                {
                    try
                    {
                        bytesFromPort = Port.BytesToRead;
                        if (bytesFromPort != 0)
                        {
                            line = Port.ReadLine();
                            list.Add(line);
                            Common.DebugLogDetailed("Exchange.ReadFromPort(): " + line);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        list = new List<string>();
                        if (_portOpen)
                        {
                            ReinitializePort();
                            Common.DebugLogDetailed("Unexpected EXCEPTION IN Exchange.ReadFromPort(): " + ex.ToString());
                        }
                        FlowController._Errors.AddToList(ex.Message);
                        break;
                    }
                }
            }
            else
            {
                Common.DebugLogDetailed("Exchange.ReadFromPort(): ReinitializePort()");
                ReinitializePort();
            }
            return list;
        }

        /// <summary>
        /// Set at construction, on a successful InitializePort, and at the start of each reopen
        /// attempt; it gates ReinitializePort.
        /// </summary>
        private System.DateTime _lastReset = System.DateTime.UtcNow;
        /// <summary>
        /// Closes and recreates the SerialPort and reattaches the handler chosen at setup. A call
        /// within 10 seconds of the last attempt returns at once. Example: with the last attempt at
        /// t=0, a call at t=4 s does nothing and one at t=12 s reopens. If Open fails, the port
        /// stays marked closed, and later Send or read calls retry once the window has passed.
        /// </summary>
        internal void ReinitializePort()
        {
            try
            {
                if (_lastReset.AddSeconds(10) > System.DateTime.UtcNow) { return; } //only reset once every 10 seconds
                // _portOpen and _lastReset are both updated before Close and Open, so even a
                // failed attempt leaves the port marked closed and starts a new 10-second window.
                _portOpen = false;
                _lastReset = System.DateTime.UtcNow;

                Common.DebugLogDetailed("Exchange.ReinitializePort(): Close Port ");
                if (Port.IsOpen)
                    Port.Close();

                Common.DebugLogDetailed("Exchange.ReinitializePort(): Reopen Port ");
                Port = new SerialPort
                {
                    PortName = _portName,
                    BaudRate = _baudRate,
                    WriteTimeout = _writeTimeout
                };

                Port.Open();

                Common.DebugLogDetailed("Exchange.ReinitializePort(): Assign Receive method");
                if (_asyncReceiveData)
                    Port.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceivedAsync);
                else
                    Port.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceivedVeryAsync);

                _portOpen = true;

            }
            catch (System.IO.IOException ioex)
            {               
                Common.DebugLogDetailed("Exchange.ReinitializePort(): IOException " + ioex.ToString());
                FlowController._Errors.AddToList(ioex.Message);
            }
            catch (System.UnauthorizedAccessException unex)
            {              
                Common.DebugLogDetailed("Exchange.ReinitializePort(): UnauthorizedAccessException " + unex.ToString());
                FlowController._Errors.AddToList(unex.Message);
            }
            catch (System.Exception ex)
            {              
                Common.DebugLogDetailed("Exchange.ReinitializePort(): Exception " + ex.ToString());
                FlowController._Errors.AddToList(ex.Message);
            }
        }
    }
}
