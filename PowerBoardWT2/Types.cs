using System;
using System.Linq;

namespace PowerBoardWT2
{
    class Types
    {

        /// <summary>
        /// Sequences return None once past their last step. ReadStatus closes every multi-step read
        /// except the NotQuiet/Quiet pair.
        /// </summary>
        public enum Commands
        {
            /// <summary>
            /// Cannot be parsed to a string command.
            /// </summary>
            None,
            /// <summary>
            /// First command for a three step sequence. Prepares the command to read from bat one.
            /// </summary>
            PrepareBatOne,
            /// <summary>
            /// Second command for reading the voltage.
            /// </summary>
            PrepareReadVoltage,
            /// <summary>
            /// Third command reading the status
            /// </summary>
            ReadStatus,
            /// <summary>
            /// First command for a three step sequence. Prepares the command to read from bat two.
            /// </summary>
            PrepareBatTwo,
            /// <summary>
            /// Second command for reading the current.
            /// </summary>
            PrepareReadCurrent,
            /// <summary>
            /// Reads the external voltage
            /// </summary>
            ReadExternalVoltage,
            /// <summary>
            /// Sets the quiet command to true
            /// </summary>
            Quiet,
            /// <summary>
            /// Stops charging
            /// </summary>
            InhibitLTC,
            /// <summary>
            /// Sets the quiet command to false
            /// </summary>
            NotQuiet,
            /// <summary>
            /// First command for a two step sequence reading if bat one is charging. 
            /// WARNING Mostly redundant
            /// </summary>
            IsChargingOne,
            /// <summary>
            /// Second command for reading if charging
            /// </summary>
            PrepareReadIsCharging,
            /// <summary>
            /// Generic command for preparing a read operation from bat one or two.
            /// </summary>
            PrepareBat,
            /// <summary>
            /// Smbr 0a 02 -> string msb = 0x5f means external supply present.
            /// </summary>
            ACPresent,
            /// <summary>
            /// ACPresent requires two steps. Prepare read AC present and then read staus. 
            /// </summary>
            ReadACPresent,
            /// <summary>
            /// Read the firmware version.
            /// </summary>
            Version,
            /// <summary>
            /// Read status of either bat one or two to deterimine if it is connected
            /// </summary>
            PrepareReadIsConnected,
        }

        /// <summary>
        /// Every value except None maps to a sequence in GenerateSequence and to a default in
        /// IfErrors. A new value needs both; otherwise it yields null and a recorded error.
        /// </summary>
        public enum Requests
        {
            None,
            Current,
            Voltage,
            ChargeLevel,
            Capacity,
            Temperature,
            IsCharging,
            /// <summary>
            /// Served by ReadACPresent followed by ReadStatus, not by the ACPresent command.
            /// </summary>
            ACPresent,
            ACVoltage,
            Version,
            IsConnected
        }
    }
}
