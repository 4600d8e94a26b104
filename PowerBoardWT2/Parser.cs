/*
 * Converts command enums to the board's text protocol and decodes its replies. HandleReply strips
 * unsolicited notification lines from the received list and raises ButtonPressed or
 * CheckBatteryOut for some of them. It signals retries by moving the sequence back a stage and
 * returns the one line that carries the answer. StringToData then routes that line by request to a
 * hex, bit-test, millivolt or key=value decoder and stores the result in Data. Conversion failures
 * throw to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PowerBoardWT2
{
    class Parser
    {
        /// <summary>
        /// Status prefixes; GetStatusData strips the first one found in the reply before
        /// conversion.
        /// </summary>
        List<String> listOfTypeStrings = new List<String>()
        {
            "Status=1 last read=",
            "Status=2 last read=",
            "Status=0 last read=" 
        };

        /// <summary>
        /// Last decoded value, overwritten by each StringToData call for a handled request and read
        /// back by FlowController.Request.
        /// </summary>
        private object _oData;
        /// <summary>
        /// Both flags are only ever set to true by HandleReply when a button or alert notification
        /// is seen; nothing in this class resets them.
        /// </summary>
        bool _bButtonPressed;
        bool _bBatteryOut;
        #region properties
        internal object Data
        {
             get { return _oData;}
	         set { _oData = value;}
        }

        internal bool ButtonPressed
        {
            get { return _bButtonPressed; }
            set { _bButtonPressed = value; }
        }

        public bool CheckBatteryOut
        {
            get { return _bBatteryOut; }
            set { _bBatteryOut = value; }
        }
        #endregion

        /// <summary>
        /// Maps each command to the text sent on the port. PrepareReadIsCharging and
        /// PrepareReadIsConnected send the same text. Commands without a case, such as None,
        /// IsChargingOne, PrepareBat and ACPresent, give an empty string.
        /// </summary>
        internal string CommandsToString(Types.Commands commands)
        {
            switch (commands)
            {
                case Types.Commands.PrepareBatOne:
                    return "smbw 0a 01 1000";
                case Types.Commands.PrepareBatTwo:
                    return "smbw 0a 01 2000";
                case Types.Commands.ReadStatus:
                    return "smbs";
                case Types.Commands.PrepareReadVoltage:
                    return "smbr 0b 09"; //Voltage
                case Types.Commands.PrepareReadCurrent:
                    return "smbr 0b 0a"; //Current
                case Types.Commands.PrepareReadIsCharging:
                    return "smbr 0a 01"; //Read Bat[id].Status
                case Types.Commands.PrepareReadIsConnected:
                    return "smbr 0a 01"; //Read Bat[id].Status
                case Types.Commands.ReadExternalVoltage:
                    return "adc"; //external volatge
                case Types.Commands.Quiet:
                    return "quiet"; //Sets quiet command to true
                case Types.Commands.NotQuiet:
                    return "quiet 0"; // Sets quiet command to false
                case Types.Commands.InhibitLTC:
                    return "ltcstop";
                case Types.Commands.ReadACPresent:
                    return "smbr 0a 02";
                case Types.Commands.Version:
                    return "version";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Handle the reply from the serial port
        /// </summary>
        /// <param name="listReply"></param>
        internal string HandleReply(List<string> listReply, AbstractSequence sequence, Types.Requests request, int iBat)
        {                                              
            int index;
            // An empty read is treated as a port failure; FlowController.Request catches the
            // IOException and records it.
            if (listReply.Count == 0)
            {
                throw new System.IO.IOException("The reply that was read was either empty or something went wrong when reading from the serial port.");                
            }           

            //Remove automatic messages
            if (listReply.Contains("IO: In EXTF=on."))
            {//External power ON                
                // List.Remove drops only the first matching line, so a notification repeated
                // within one read leaves a copy behind.
                listReply.Remove("IO: In EXTF=on.");
                
            }
                else if (listReply.Contains("IO: In EXTF=off."))
            {//External power OFF
                listReply.Remove("IO: In EXTF=off.");
            }
            // The test comes down to whether "LTC: SMBALERT cleared" is present. When it is, that
            // line and one "IO: In ALERT=off." line are removed.
            if (listReply.Contains("LTC: SMBALERT cleared") && listReply.Contains("IO: In ALERT=off.") || listReply.Contains("LTC: SMBALERT cleared"))
            {
               
                listReply.Remove("LTC: SMBALERT cleared");
                listReply.Remove("IO: In ALERT=off.");
            }
            else if(listReply.Contains("LTC: SMBALERT raised") && listReply.Contains("IO: In ALERT=on.") || listReply.Contains("LTC: SMBALERT raised"))
            {
                listReply.Remove("LTC: SMBALERT raised");
                listReply.Remove("IO: In ALERT=on.");
                CheckBatteryOut = true;
                
            }
            // A press or a release notification, alone or paired, counts as a button press.
            if (listReply.Contains("IO: In PBTN=on.") && listReply.Contains("IO: In PBTN=off."))
            {//Power button pressed
                ButtonPressed = true;
                listReply.Remove("IO: In PBTN=on.");
                listReply.Remove("IO: In PBTN=off.");
            }
            else if (listReply.Contains("IO: In PBTN=off."))
                {
                    ButtonPressed = true;
                    listReply.Remove("IO: In PBTN=off.");
                }
            
            else if (listReply.Contains("IO: In PBTN=on."))
            {
                ButtonPressed = true;
            listReply.Remove("IO: In PBTN=on.");                
            }
            // The quiet acknowledgements are removed together with the "<begin quiet>" and "<end>"
            // lines, so none of them is picked as the answer.
            if (listReply.Contains("Is now quiet"))
            {
                listReply.Remove("<begin quiet>");
                listReply.Remove("Is now quiet");
                listReply.Remove("<end>");
            } 
        else if (listReply.Contains("No longer quiet"))
     
                {
                    listReply.Remove("<begin quiet>");
                    listReply.Remove("No longer quiet");
                    listReply.Remove("<end>"); 
            }

            //Check if the SMBUS busy
            if (listReply.Contains("SMBUS busy"))
            {               
                sequence.Stage--; //Retry
                sequence.CompletedExecution = false; //Retry
            }
            else if (ContainsPartOfString(listReply, "not started"))
            {
                sequence.Stage--; //Retry
                sequence.CompletedExecution = false; //Retry
            }
                else // Look for the reply matching the requested battery or value
                {
                    // Battery numbers are 1-based here and 0-based in the reply: iBat 1 looks for
                    // "#BAT: id=0" and iBat 2 for "#BAT: id=1". Battery matching is tried before
                    // the request-specific searches.
                    if (iBat == 1 && ContainsPartOfString(listReply, "#BAT: id=0", out index))
                        return listReply[index];
                    if (iBat == 2 && ContainsPartOfString(listReply, "#BAT: id=1", out index))
                        return listReply[index];
                    // ACVoltage and ChargeLevel take the first line containing their marker. Other
                    // requests, or a missing marker, fall through to the positional pick.
                    if (request == Types.Requests.ACVoltage)
                    {
                        for (int i = 0; i < listReply.Count; i++)
                        {
                            if (listReply[i].Contains("EXTAC: "))
                                return listReply[i];
                        }
                    }
                    else if (request == Types.Requests.ChargeLevel)
                    {
                        for (int i = 0; i < listReply.Count; i++)
                        {
                            if (listReply[i].Contains("#PSU: "))
                                return listReply[i];
                        }
                    }
                    

              
			}
            
            //Return the second string (index 1), or the first if the count was less than 2
            try
            {
                // After the removals, two or more lines give the second one and a single line
                // gives the first. A list emptied by removals throws at index 0, which is recorded
                // and turned into "".
                if (listReply.Count > 1)
                    return listReply[1]; 
                else
                {
                    Common.DebugLogDetailed("Parser(): WARNING ListReply.Count < 2, returning listReply[0])");
                    return listReply[0]; 
                }
            }
            catch (ArgumentOutOfRangeException oEx)
            {
                FlowController._Errors.AddToList(oEx.Message);
                return "";
            }
            
        }

        /// <summary>
        /// True as soon as one item contains the text as a substring; an empty list gives false.
        /// </summary>
        private bool ContainsPartOfString(List<string> listToBeSearched, string stringOfInterest)
        {
            bool foundIt = false;
            foreach (string item in listToBeSearched)
            {
                if (item.Contains(stringOfInterest))
                {
                    foundIt = true;
                    break;
                }
            }
            return foundIt;
        }

        /// <summary>
        /// index counts the items passed before the match, so a match in the third item gives 2.
        /// Without a match it equals the list count, so the return value must be checked before
        /// index is used.
        /// </summary>
        private bool ContainsPartOfString(List<string> listToBeSearched, string stringOfInterest, out int index)
        {
            bool foundIt = false;
            int count = 0;
            foreach (string item in listToBeSearched)
            {
                if (item.Contains(stringOfInterest))
                {
                    foundIt = true;
                    break;
                }
                count++;
            }

            index = count;

            return foundIt;
        }

        /// <summary>
        /// For None, or any request without a case, Data keeps its previous value. Version stores
        /// the selected line unchanged.
        /// </summary>
        internal void StringToData(string stringReply, Types.Requests request, int iBat)
        {
            switch (request)
            {
                case Types.Requests.None:
                    break;
                case Types.Requests.Current:
                    Data = GetStatusData(stringReply, request, iBat);                             
                break;
		        case Types.Requests.Voltage:
                Data = GetStatusData(stringReply, request, iBat);                   
                break;
                
                case Types.Requests.ChargeLevel:
                    Data = GetNonQuietData(stringReply, request);
                    break;
                case Types.Requests.Capacity:
                    Data = GetNonQuietData(stringReply, request);
                    break;
                case Types.Requests.Temperature:
                    Data = GetNonQuietData(stringReply, request);
                    break;
                case Types.Requests.IsCharging:
                    Data = GetStatusData(stringReply, request, iBat);
                    break;
                case Types.Requests.IsConnected:
                    Data = GetStatusData(stringReply, request, iBat);
                    break;
                case Types.Requests.ACPresent:
                    Data = GetStatusData(stringReply, request, iBat);
                    break;
                case Types.Requests.ACVoltage:                    
                    Data = GetAdcData(stringReply);                    
                    break;
                case Types.Requests.Version:
                    Data = stringReply;
                    break;  
            }
            
        }

        /// <summary>
        /// When no status prefix is present, typeString stays empty, and Regex.Replace with an
        /// empty pattern leaves the reply unchanged.
        /// </summary>
        private object GetStatusData(string stringReply, Types.Requests request, int iBat)
        {
            string typeString = "";
            
            for (int i = 0; i < listOfTypeStrings.Count; i++)
            {
                if (stringReply.Contains(listOfTypeStrings[i]))
                {
                    typeString = listOfTypeStrings[i];
                    break;
                }
            }

                return ConvertToData(stringReply, typeString, request, iBat);
           
        }

        private object ConvertToData(string stringReply, string typeString, Types.Requests request, int iBat)
        {
            // typeString is used as a regular expression; the status prefixes contain no special
            // characters, so they match literally.
            string resString = Regex.Replace(stringReply, typeString, string.Empty);
            // Boolean requests are decided from single characters. Everything else is read as
            // hexadecimal, so a remainder of "1f40" becomes 8000, and a non-hex remainder throws
            // FormatException to the caller.
            if (request == Types.Requests.IsCharging || request == Types.Requests.ACPresent || request == Types.Requests.IsConnected)
                return ConvertToBool(resString, request, iBat);
            else
            return Convert.ToInt32(resString,16);
        }

        private object GetAdcData(string stringReply)
        {
             // For example, "EXTAC: 12000 mV" becomes "12000" and then 12000. Leftover non-digit
             // text makes Convert.ToInt32 throw.
             string resString = Regex.Replace(stringReply, "EXTAC: ", string.Empty);
             string extAc = Regex.Replace(resString, " mV", string.Empty);
             return Convert.ToInt32(extAc);
        }

        /// <summary>
        /// Finds a value by key in a line printed while quiet mode was off. An unsupported request
        /// returns -9998 and a missing key returns -9999, both plain ints that the caller receives
        /// as data.
        /// </summary>
        private int GetNonQuietData(string stringReply, Types.Requests request)
        {
            //A variable was requested, but the quiet mode was not set. The return value thus starts with the typeString
            //can also be "lvl="

            //Hack transform request into type string
            string typeString = "";
            switch(request)
            {
                case Types.Requests.Temperature:
                    typeString = "T=";
                    break;
                case Types.Requests.ChargeLevel:
                    typeString = "lvl=";
                    break;                
                case Types.Requests.Capacity:
                    typeString = "cap=";
                    break;
                default:
                     Common.DebugLogDetailed("GetNonQuietData(): ERROR request=" + request.ToString() + " NOT supported IN " + stringReply);
                    return -9998; //ERROR
            }

            // For example, with a reply containing "lvl=87% T=...", the substring from "lvl=" is
            // split at spaces. The first piece, "lvl=87%", loses its key and the percent sign,
            // giving 87.
            int index = stringReply.IndexOf(typeString);        

            if (index >= 0)
            {
                Common.DebugLogDetailed("GetNonQuietData(): typeString=" + typeString + " FOUND at index=" + index.ToString() + " IN " + stringReply);


                //Take the substring from the point of interest
                string tempString = stringReply.Substring(index);
                //Split it at the space to separate the value 
                string[] split = tempString.Split(" ".ToCharArray());
                //Remove the type substring such that the value remains
                string resString = Regex.Replace(split[0], typeString, string.Empty);

                Common.DebugLogDetailed("GetNonQuietData(): resString=" + resString);

                if(request == Types.Requests.ChargeLevel)
                {
                    resString = resString.Replace("%","");
                Common.DebugLogDetailed("GetNonQuietData(): resString replaced %=" + resString);
                }

                //Convert the value to an int               
                return Convert.ToInt32(resString);
            }
            else
            {
                Common.DebugLogDetailed("GetNonQuietData(): ERROR typeString=" + typeString + " NOT FOUND IN " + stringReply);                               
                return -9999; //ERROR
            }            
        }

        /// <summary>
        /// Builds a list of character codes from the remainder, then tests single characters:
        /// position 2 for IsCharging, position 3 for IsConnected, position 0 for ACPresent. A
        /// remainder too short for the tested position throws ArgumentOutOfRangeException.
        /// </summary>
        private bool ConvertToBool(string resString, Types.Requests request, int iBat)
        {
            //Split the string into its individual bytes
            CharEnumerator resStringEnum = resString.GetEnumerator();
            bool proceed = resStringEnum.MoveNext();
            List<int> bytes = new List<int>();
            while (proceed)
            {
                int newChar = resStringEnum.Current;
                proceed = resStringEnum.MoveNext();
                bytes.Add(newChar);
            }
           
                        
            //Filter the status bit:       
            //Bit	Name	Description
            // 0    DCHG    If this bit is set, then the BAT battery can support discharge current
            // 1    ~DOC    If this bit is set, then the BAT battery can support charge current
            // 2    CHARGING    If this bit is set, then the BAT battery is charging
            // 3    CONNECTED	If this bit is set, then the BAT battery is connected

            switch (request)
            {
                case Types.Requests.IsCharging:
                    // Battery one counts as charging when the character is '1' or '3', battery two
                    // when it is '2' or '3'.
                    if (iBat == 1)
                        return (bytes[2] == '1' || bytes[2] == '3') && !(bytes[2] == '0');
                    else
                        return (bytes[2] == '2' || bytes[2] == '3') && !(bytes[2] == '0');

                case Types.Requests.IsConnected:
                    // The same character test as IsCharging, applied to position 3.
                    if (iBat == 1)
                        return (bytes[3] == '1' || bytes[3] == '3') && !(bytes[3] == '0');
                    else
                        return (bytes[3] == '2' || bytes[3] == '3') && !(bytes[3] == '0');

                case Types.Requests.ACPresent:
                    //[Name] External power present
                    //[Description] The state of the EinON signal, which is routed to 1-wire status register bit 2. This bit follows the LT3651 PGOOD pin for the external ac wall adapter, but it can also be externally driven (e.g., by a USB host).
                    return (bytes[0] == '5');

            }

            return false; //should never happen,we dont want to return a default value..
        }
    }
}
