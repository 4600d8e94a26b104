/*
 * A console test harness that asks for a COM port number and initializes an ACollOfGets on it. It
 * then runs Poll, Extras, Power and About in turn, waiting for ENTER between them and printing the
 * returned fields. When a Poll or Extras result has IsError set, the error list is printed as
 * well.
 */
using System;

namespace PowerBoardWT2
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Console.Write("Input COM Port number (0-99)?");
            string com = System.Console.ReadLine();
            // Non-numeric input makes Convert.ToInt32 throw a FormatException that is not caught
            // here. Parsing and rebuilding normalises the name, so input "07" becomes "COM7".
            int iCom = Convert.ToInt32(com);
            com = "COM" + iCom;
            System.Console.WriteLine("Initialize comport: " + com);

            ACollOfGets oACOG = new ACollOfGets();
            // Called once, before any of the poll calls below.
            oACOG.Initialize(com);

            PollOutput oPollOutp = oACOG.Poll();

            System.Console.WriteLine("Poll returned: ");
            System.Console.WriteLine("  BatOneChargeLevel: " + oPollOutp.BatOneChargeLevel.ToString());
            System.Console.WriteLine("  BatOneVoltage: " + oPollOutp.BatOneVoltage.ToString());
            System.Console.WriteLine("  ExternalVoltage: " + oPollOutp.ExternalVoltage.ToString());
            System.Console.WriteLine("  IsBatOneCharging: " + oPollOutp.IsBatOneCharging.ToString());
            System.Console.WriteLine("  IsBatOneConnected: " + oPollOutp.IsBatOneConnected.ToString());
            System.Console.WriteLine("  BatTwoChargeLevel: " + oPollOutp.BatTwoChargeLevel.ToString());
            System.Console.WriteLine("  IsExternalPower: " + oPollOutp.IsExternalPower.ToString());
            System.Console.WriteLine("  BatTwoVoltage: " + oPollOutp.BatTwoVoltage.ToString());
            System.Console.WriteLine("  IsBatTwoCharging: " + oPollOutp.IsBatTwoCharging.ToString());
            System.Console.WriteLine("  IsBatTwoConnected: " + oPollOutp.IsBatTwoConnected.ToString());
            System.Console.WriteLine("  IsError: " + oPollOutp.IsError.ToString());
            if (oPollOutp.IsError)
            {
                string[] errorList = oACOG.GetErrorList();
                foreach (string item in errorList)
                    System.Console.WriteLine("    Error: " + item);
            }

            System.Console.WriteLine("Press ENTER to poll extras..");
            System.Console.ReadLine();

            PollExtras oPollExtras = oACOG.Extras();

            System.Console.WriteLine("PollExtras returned: ");
            System.Console.WriteLine("  BatOneCurrent: " + oPollExtras.BatOneCurrent.ToString());
            System.Console.WriteLine("  BatTwoCurrent: " + oPollExtras.BatTwoCurrent.ToString());
            System.Console.WriteLine("  BatOneCapacity: " + oPollExtras.BatOneCapacity.ToString());
            System.Console.WriteLine("  BatTwoCapacity: " + oPollExtras.BatTwoCapacity.ToString());
            System.Console.WriteLine("  BatOneTemperature: " + oPollExtras.BatOneTemperature.ToString());
            System.Console.WriteLine("  BatTwoTemperature: " + oPollExtras.BatTwoTemperature.ToString());
            System.Console.WriteLine("  IsError: " + oPollExtras.IsError.ToString());
            if (oPollExtras.IsError)
            {
                string[] errorList = oACOG.GetErrorList();
                foreach (string item in errorList)
                    System.Console.WriteLine("    Error: " + item);
            }

            System.Console.WriteLine("Press ENTER to poll power..");
            System.Console.ReadLine();

            // Unlike Poll and Extras, the Power and About results are printed without their
            // IsError flag or the error list.
            PollPower oPollPower = oACOG.Power();

            System.Console.WriteLine("Power returned: ");
            System.Console.WriteLine("  IsPowerButtonPressed: " + oPollPower.IsPowerButtonPressed.ToString());

            System.Console.WriteLine("Press ENTER to poll about..");
            System.Console.ReadLine();
            PollAbout oPollAbout = oACOG.About();

            System.Console.WriteLine("About returned: ");
            System.Console.WriteLine("  DLLVersion: " + oPollAbout.DLLVersion);
            System.Console.WriteLine("  FirmwareVersion: " + oPollAbout.FirmwareVersion);

            System.Console.WriteLine("Press ENTER to exit..");
            // Both ReadLine and Read follow the prompt, so the program waits for input twice
            // before it exits.
            System.Console.ReadLine();
            System.Console.Read();            

        }
    }
}
