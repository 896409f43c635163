/*
 * Formats log messages with a severity prefix such as "Log => " or "Warning => " and hands each
 * line to writeLogLine. writeMultipleLogs does this once per array element, with the given prefix
 * between tag and message. clearLog deletes the log file, resolved against the current working
 * directory. consoleOutPut writes to standard output without any prefix.
 */
using System;
using System.IO;

class Tracking
{
    public const string sLogFileName = "TalmeniaUninstallerActions.log";

    public static void clearLog()
    {
        if (File.Exists(sLogFileName))
        {
            File.Delete(sLogFileName);
        }
    }
    public static void writeLog(String sMessage)
    {
        string sFinalMessage = "Log => " + sMessage;
        writeLogLine(sFinalMessage);
    }
    public static void writeMultipleLogs(String[] sMessages, String sPrefix)
    {
        string sFinalMessage;
        for (int z = 0; z < sMessages.Length; z++)
        {
            sFinalMessage = "Log => " + sPrefix + " " + sMessages[z];
            writeLogLine(sFinalMessage);
        }
    }

    public static void writeWarningLog(String sMessage)
    {
        string sFinalMessage = "Warning => " + sMessage;
        writeLogLine(sFinalMessage);
    }
    public static void writeErrorLog(String sMessage)
    {
        string sFinalMessage = "ERRROR => " + sMessage; ;
        writeLogLine(sFinalMessage);
    }
    static void writeLogLine(String sMsg)
    {
    }
    public static void consoleOutPut(String sMsg)
    {
        System.Console.WriteLine(sMsg);
    }
}
