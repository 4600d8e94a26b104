/*
 * Appends timestamped debug lines to a general log and a detailed log, opening and closing the
 * file on every call. The synchronized static methods all lock on the Common type, so lines
 * written from the serial event thread and from callers never interleave.
 */
using System.IO;
using System.Collections.Generic;
using System;
using System.Runtime.CompilerServices;

namespace PowerBoardWT2
{
    class Common
    {
        [MethodImpl(MethodImplOptions.Synchronized)]
        static public void DebugLog(string debugMessage)
        {
            StreamWriter fileWriter = new StreamWriter("C:\\\\tmp\\\\powerboard.log", true);
            // DateTime.UtcNow is concatenated using its default, culture-formatted ToString, so
            // the timestamp shows UTC time without a zone marker.
            fileWriter.WriteLine(DateTime.UtcNow + " : " + debugMessage);
            fileWriter.Flush();
            fileWriter.Close();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        static public void DebugLogDetailed(string debugMessage)
        {
            StreamWriter fileWriter = new StreamWriter("C:\\\\tmp\\\\powerboard_detailed.log", true);
            fileWriter.WriteLine(DateTime.UtcNow + " : " + debugMessage);
            fileWriter.Flush();
            fileWriter.Close();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        static public void DebugLogDetailed(string debugMessage, List<String> strList)
        {
            StreamWriter fileWriter = new StreamWriter("C:\\\\tmp\\\\powerboard_detailed.log", true);
            fileWriter.WriteLine(DateTime.UtcNow + " : " + debugMessage);
            // After the message line, each list item goes on its own line with its own timestamp.
            foreach (string strItem in strList)
            {
                fileWriter.WriteLine(DateTime.UtcNow + " : strItem = " + strItem);
            }
            fileWriter.Flush();
            fileWriter.Close();
        }

    }
}
