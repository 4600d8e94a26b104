/*
 * Drives request and reply exchanges with the power board over a serial port. GenerateSequence
 * turns a request into a sequence of commands. Request sends each step through Send, collects the
 * lines Exchange has received, and passes them to Parser.HandleReply to pick the line that
 * matters. Once the sequence reports completion, Parser.StringToData stores the value in
 * Parser.Data, which Request returns. Any exception along the way is logged and added to the
 * static _Errors list; while that list holds entries, Request skips the port and returns a
 * per-request default from IfErrors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace PowerBoardWT2
{
    public class FlowController
    {
        Exchange _oExchange;
        Parser _oParser;
        internal Exchange Exchange
        {
            get { return _oExchange; }
            set { _oExchange = value; }
        }
        internal Parser Parser
        {
            get { return _oParser; }
            set { _oParser = value; } 
        }
        /// <summary>
        /// Static, so errors recorded by any FlowController, or by Parser through
        /// FlowController._Errors, make IsError true for every instance.
        /// </summary>
        internal static Errors _Errors = new Errors();
        static bool _bPollRunning;
        public static bool PollRunning
        {
            get { return _bPollRunning; }
            set { _bPollRunning = value; }
        }
        public FlowController(string portName)
        {
            // Exchange is built from portName and does the actual sending and receiving. Parser
            // keeps the last decoded value between calls.
            this.Exchange = new Exchange(portName,true);
            this.Parser = new Parser();         
        }

        internal void Quiet()
        {
            // Send records failures instead of throwing, so a failed quiet command only shows up
            // later through IsError.
            Send(Types.Commands.Quiet); //Send only quiet once before polling
            Thread.Sleep(1000);
        }

        internal void InhibitLTC()
        {
            Send(Types.Commands.InhibitLTC);
            Thread.Sleep(1000);
        }

        internal object Request(Types.Requests request)
        {
            // iBat 3 matches neither battery branch in Parser.HandleReply. In GenerateSequence,
            // any value other than 1 selects the bat-two prepare command.
            return Request(request, 3); //This should never happen under normal conditions, so iBat will be 3 (none of the cases) so that the results are invalid.
        }

        /// <summary>
        /// Loops without end, reading whatever Exchange has received every five seconds and only
        /// logging it. The loop is left, and 0 returned, only when an exception is thrown and
        /// recorded in _Errors.
        /// </summary>
        internal object RequestReadOnly()
        {
            Common.DebugLogDetailed("Request(): Entering RequestReadOnly"); 
            Thread.Yield();    
            List<string> listReply = new List<string>();    
            try
            {
        
                while (true)
                {
                    listReply = Exchange.GetReceived();
                
                    if (listReply.Count > 0)
                    {
                
                        Common.DebugLogDetailed("RequestReadOnly(): listReply from GetRecevied()", listReply);
                        //Just for debugging
                        foreach (string s in listReply)
                        {
                            Common.DebugLogDetailed("RequestReadOnly(): Received " + s);
                        }                 
                    }                
                Thread.Sleep(5000);
                }

            }//try
            catch (ArgumentOutOfRangeException oEx)
            {
                Common.DebugLogDetailed("Request(): ArgumentOutOfRangeException: " + oEx.ToString());
                _Errors.AddToList(oEx.Message);
            }
            catch (FormatException oEx)
            {
                Common.DebugLogDetailed("Request(): FormatException: " + oEx.ToString());
                _Errors.AddToList(oEx.Message);
            }
            catch (Exception oEx)
            {
                Common.DebugLogDetailed("Request(): Exception: " + oEx.ToString());
                _Errors.AddToList(oEx.Message);
            } 
            return 0;
        }

        /// <summary>
        /// Returns the decoded value as an object: an int for numeric requests, a bool for status
        /// requests, a string for Version. When any error has been recorded, including one from an
        /// earlier call, it returns the IfErrors default instead.
        /// </summary>
        internal object Request(Types.Requests request, int iBat)
        {
 	        Common.DebugLogDetailed("Request(): Entering Request with " + request.ToString());
            Thread.Yield(); //Relinquishes the remainder of this thread's timeslice to the operating system;
            Common.DebugLogDetailed("Request(): Entering Request after Yield with " + request.ToString());            
            if (_Errors == null)
                Common.DebugLogDetailed( "Request(): Errors unexpected null ");
            // An error left in the shared list short-circuits the request, so nothing is sent
            // while the list holds entries.
            if (_Errors.IsError())
            {
                Common.DebugLogDetailed("Request(): IsError is true");
                return IfErrors(request);
            }
            else
            {                
                Common.DebugLogDetailed("Request(): No errors continue in request with " + request.ToString());

                Common.DebugLogDetailed("Request(): GenerateSequence()");
                // An unsupported request such as None yields null here. The null is dereferenced
                // in the while condition inside the try, so it ends as a caught exception recorded
                // in _Errors, and the request returns its default.
                AbstractSequence sequence = GenerateSequence(request, iBat);

                List<string> listReply = new List<string>();
                string stringReply = ""; //initialize so comp. wont complain.
                try
                {
                    Common.DebugLogDetailed("Request(): Entering while");
                    // Each pass sends the sequence's next command. HandleReply may move the stage
                    // back and clear CompletedExecution on a busy or not-started reply, which
                    // makes the loop repeat that step.
                    while (!sequence.CompletedExecution)
                    {                        
                        Thread.Yield();
                        Common.DebugLogDetailed("Request(): After Yield, before send");

                        Send(sequence.Execute(iBat));                        
                        // Set by TwoStepSequence when its first command is NotQuiet. The first
                        // Execute sends NotQuiet and the board's output is read after 500 ms. The
                        // second Execute then advances to the last stage, sends Quiet and marks
                        // the sequence complete, so the pair runs in one pass and the lines read
                        // in between are parsed.
                        if (sequence._bNonQuietOperation)
                        {                                   
                            Common.DebugLogDetailed("Request(): In _bNonQuietOperation");
                            Thread.Sleep(500);
                            listReply = Exchange.GetReceived();
                            Common.DebugLogDetailed("Request(): listReply from GetRecevied()", listReply);

                            Common.DebugLogDetailed("Request(): Calling Send again (why?)");
                            Send(sequence.Execute(iBat));
                            Common.DebugLogDetailed("Request(): Send again..calling HandleReply with listReply");
                            stringReply = Parser.HandleReply(listReply, sequence, request, iBat);
                            Common.DebugLogDetailed("Request(): Parser.HandleReply returned: " + stringReply);
                        }
                        else
                        {
                            Common.DebugLogDetailed("Request(): Not a _bNonQuietOperation");
                            listReply = Exchange.GetReceived();                           
                            Common.DebugLogDetailed("Request(): listReply from GetRecevied()", listReply);

                            // A second read for when nothing has arrived yet. If it is still
                            // empty, HandleReply throws an IOException, which the general catch
                            // below records.
                            if (listReply.Count == 0)
                            {      
                                Common.DebugLogDetailed("Request(): listReply count == 0");
                                listReply = Exchange.GetReceived();
                                Common.DebugLogDetailed("Request(): listReply again from GetRecevied()", listReply);
                            }
                                stringReply = Parser.HandleReply(listReply, sequence, request, iBat);
                            Common.DebugLogDetailed("Request(): stringReply after  HandleReply=" + stringReply);
                        }
                   
                        // Only the final step's selected line is converted. Lines selected for
                        // earlier steps are overwritten by the next pass.
                        if (sequence.CompletedExecution)
                        {
                            Common.DebugLogDetailed("Request(): Calling StringToData");
                            Parser.StringToData(stringReply, request, iBat);
                        }

                        Common.DebugLogDetailed("Request(): completed");
                    }

                }//try
                catch (ArgumentOutOfRangeException oEx)
                {
                    Common.DebugLogDetailed("Request(): ArgumentOutOfRangeException: " + oEx.ToString());
                    _Errors.AddToList(oEx.Message);
                }
                catch (FormatException oEx)
                {
                    Common.DebugLogDetailed("Request(): FormatException: " + oEx.ToString());
                    _Errors.AddToList(oEx.Message);
                }
                catch (Exception oEx)
                {
                    Common.DebugLogDetailed("Request(): Exception: " + oEx.ToString());
                    _Errors.AddToList(oEx.Message);
                }

                Thread.Sleep(300); //Delay to make sure data is sent and replied before closing the serial connection.

                //Give a default return value, depending on what variable was requested
                if (_Errors.IsError())
                {
                    // Errors recorded during this call, including those from Send, turn the result
                    // into the default even when some steps succeeded.
                    return IfErrors(request);
                }
                else
                {
                    // Holds the value stored by the last StringToData call on this Parser.
                    return Parser.Data;
                }
            }
        }

        /// <summary>
        /// Joins the lines with no separator, so ["ab", "cd"] gives "abcd" and an empty list gives
        /// "".
        /// </summary>
        private string ListToString(List<string> listReply)
        {
            string tempString = "";
            foreach (string item in listReply)
            {
                tempString += item;
            }
            return tempString;
        }

        internal bool IsError()
        {
            return _Errors.IsError();
        }

        /// <summary>
        /// Gives the value Request returns when errors exist: 0 for the six numeric readings, false
        /// for IsCharging, ACPresent and IsConnected, "UNDEFINED" for Version, and null for None or
        /// any unlisted value.
        /// </summary>
        private object IfErrors(Types.Requests request)
        {
            switch (request)
            {
                case Types.Requests.None:
                    return null;
                case Types.Requests.Current:
                    return 0;
                case Types.Requests.Voltage:
                    return 0;
                case Types.Requests.ChargeLevel:
                    return 0;
                case Types.Requests.Capacity:
                    return 0;
                case Types.Requests.Temperature:
                    return 0;
                case Types.Requests.IsCharging:
                    return false;
                case Types.Requests.ACPresent:
                    return false;
                case Types.Requests.ACVoltage:
                return 0;
                case Types.Requests.Version:
                return "UNDEFINED";
                case Types.Requests.IsConnected:
                return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a request to the commands the board needs. Current and Voltage use three steps and
        /// choose the bat-one prepare command only for iBat 1. ChargeLevel, Temperature and
        /// Capacity switch quiet mode off and back on, and parse what the board printed in between.
        /// The status reads use a prepare command followed by ReadStatus, while ACVoltage and
        /// Version each need a single command.
        /// </summary>
        private AbstractSequence GenerateSequence(Types.Requests request, int iBat)
        {
            switch (request)
            {
                case Types.Requests.Current:
                    return iBat == 1 ? new ThreeStepSequence(Types.Commands.PrepareBatOne, Types.Commands.PrepareReadCurrent, Types.Commands.ReadStatus) : new ThreeStepSequence(Types.Commands.PrepareBatTwo, Types.Commands.PrepareReadCurrent, Types.Commands.ReadStatus);
                case Types.Requests.Voltage:
                    return iBat == 1 ? new ThreeStepSequence(Types.Commands.PrepareBatOne, Types.Commands.PrepareReadVoltage, Types.Commands.ReadStatus) : new ThreeStepSequence(Types.Commands.PrepareBatTwo, Types.Commands.PrepareReadVoltage, Types.Commands.ReadStatus);             
                case Types.Requests.ChargeLevel:
                    return new TwoStepSequence(Types.Commands.NotQuiet, Types.Commands.Quiet);   
                case Types.Requests.Temperature:
                    return new TwoStepSequence(Types.Commands.NotQuiet, Types.Commands.Quiet);
                case Types.Requests.Capacity:
                    return new TwoStepSequence(Types.Commands.NotQuiet, Types.Commands.Quiet);
                case Types.Requests.IsCharging:
                    return new TwoStepSequence(Types.Commands.PrepareReadIsCharging, Types.Commands.ReadStatus);
                case Types.Requests.IsConnected:
                    return new TwoStepSequence(Types.Commands.PrepareReadIsConnected, Types.Commands.ReadStatus);
                case Types.Requests.ACPresent:
                    return new TwoStepSequence(Types.Commands.ReadACPresent, Types.Commands.ReadStatus);
                case Types.Requests.ACVoltage:
                    return new OneStepSequence(Types.Commands.ReadExternalVoltage);
                case Types.Requests.Version:
                    return new OneStepSequence(Types.Commands.Version);
                default:
                    return null;
            }

        }

        internal string[] GetErrorList()
        {
            return _Errors.GetErrorList();
        }

        /// <summary>
        /// Custom function for sending commands. 
        /// </summary>
        private void Send(Types.Commands command)
        {
            // These four exception types are logged and recorded rather than thrown, so Request's
            // loop keeps going and its final IsError check returns the default. Any other
            // exception type still reaches the caller.
            try
            {
                Exchange.Send(command);
            }
            catch (System.IO.IOException oEx)
            {
                Common.DebugLog("IOException in Send: " + oEx.ToString());
                FlowController._Errors.AddToList(oEx.Message);
            }
            catch (UnauthorizedAccessException oEx)
            {
                Common.DebugLog("UnauthorizedAccessException in Send: " + oEx.ToString());
                FlowController._Errors.AddToList(oEx.Message);
            }
            catch (InvalidOperationException oEx)
            {
                Common.DebugLog("InvalidOperationException in Send: " + oEx.ToString());
                FlowController._Errors.AddToList(oEx.Message);
            }
            catch (TimeoutException oEx)
            {
                Common.DebugLog("TimeoutException in Send: " + oEx.ToString());
                FlowController._Errors.AddToList(oEx.Message);
            }

        }
    
    }

      
}
