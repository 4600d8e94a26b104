/*
 * Declares the COM-visible contract and its result structs. The fixed Guid attributes give COM
 * clients a stable identity for the interface and for each struct. Each struct carries an IsError
 * flag alongside its readings, and GetErrorList returns the text of the recorded errors.
 */
using System;
using System.Runtime.InteropServices;

namespace PowerBoardWT2
{
    [Guid("42D1FDAD-41E5-40B4-8FE9-00DC1F5C40E0")]
    [ComVisibleAttribute(true)]
    public interface IACollOfGets
    {
        PollOutput Poll();
        PollAbout About();
        PollPower Power();
        PollExtras Extras();
        /// <summary>
        /// Program calls this with a port name such as "COM3" before any of the poll methods.
        /// </summary>
        bool Initialize(string sPortName);
        string[] GetErrorList();
    }

    [Guid("16297167-DCF3-4209-83A7-F8B4FFA5BCF8")]
    [ComVisibleAttribute(true)]
    public struct PollOutput
    {
        public bool IsBatOneConnected;
        public bool IsBatTwoConnected;
        public bool IsExternalPower;
        public bool IsBatOneCharging;
        public bool IsBatTwoCharging;
        public bool IsError;

        public int ExternalVoltage;
        public int BatOneChargeLevel;  
        public int BatTwoChargeLevel;

        public int BatOneVoltage;
        public int BatTwoVoltage;

    }

    [Guid("A5015ABF-7176-4E17-A9B6-535BAC3DBF65")]
    [ComVisibleAttribute(true)]
    public struct PollExtras
    {
        public int BatOneCurrent;
        public int BatTwoCurrent;
        public int BatOneCapacity;
        public int BatTwoCapacity;
        public int BatOneTemperature;
        public int BatTwoTemperature;
        public bool IsError;
    }

    [Guid("DB1126E5-3BD4-4DAE-A1D3-0C6B74FE7D67")]
    [ComVisibleAttribute(true)]
    public struct PollPower
    {
        public bool IsPowerButtonPressed;
        public bool IsError;

    }

    [Guid("27684874-E889-410C-A087-9135A725F4D6")]
    [ComVisibleAttribute(true)]
    public struct PollAbout
    {
        public string DLLVersion;
        public string FirmwareVersion;
        public bool IsError;
    }
}
