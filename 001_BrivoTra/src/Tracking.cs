/*
 * Appends prefixed log lines to a fixed log file resolved against the current working folder and
 * echoes them to the console, but only while StateService.CreateDebugFile is true.
 */
using System;
using System.IO;

using BrivoTra.Services;

namespace BrivoTra;

internal class Tracking
{
    public const string sLogFileName = "BrivoTraActions.log";

    /// <summary>
    /// Deletes the log whatever the debug flag says.
    /// </summary>
    public static void clearLog()
    {
        if (File.Exists(sLogFileName))
        {
            File.Delete(sLogFileName);
        }
    }

    public static void writeLog(String sMessage)
    {
        string dummy = "Log => " + sMessage;

        writeLogLine(dummy);
    }

    public static void writeMultipleLogs(String[] sMessages, string sPrefix)
    {
        for (int i = 0; i < sMessages.Length; i++)
        {
            string dummy = "Log => " + sPrefix + " " + sMessages[i];

            writeLogLine(dummy);
        }
    }

    public static void writeWarningLog(String sMessage)
    {
        string dummy = "Warning => " + sMessage;

        writeLogLine(dummy);
    }

    public static void writeErrorLog(String sMessage)
    {
        string dummy = "ERRROR => " + sMessage;
        writeLogLine(dummy);
    }

    private static void writeLogLine(String sMsg)
    {
        if (!StateService.CreateDebugFile)
            return;

        // The file is opened in append mode and closed again for every line.
        StreamWriter strLog = new StreamWriter(sLogFileName, true);

        strLog.WriteLine(sMsg);

        strLog.Close();

        consoleOutPut(sMsg);
    }

    public static void consoleOutPut(string sMsg)
    {
      Console.WriteLine(sMsg);
    }


}
