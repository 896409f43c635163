/*
 * Creates and removes Windows shortcuts. CreateShortCut and DeleteShortCutFolder each build a
 * short VBScript, with quotes in the inserted values doubled. ExecuteVBScript writes the script to
 * a temporary .vbs file, starts it, waits for it to finish and deletes the file.
 * DeleteShortCutWindowsAPI deletes a folder directly through .NET. Errors while running a script
 * are swallowed, so callers get no failure signal.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using BrivoTra.Classes;

namespace BrivoTra.Services
{
    public static class ShortcutService
    {
        /// <summary>
        /// In the script, {0} is a literal double quote, so each value becomes a quoted VBScript
        /// string. The working directory is the target's folder, and IconLocation "target,0" uses
        /// the target's first icon. For example, target C:\Games\run.exe gives the working
        /// directory C:\Games.
        /// </summary>
        public static void CreateShortCut(string nPath, string nTarget, string arguments)
        {
            // ToUpper makes the check case-insensitive: "Game.lnk" passes, while "Game.exe" throws
            // ArgumentException.
            string ext = Path.GetExtension(nPath).ToUpper();
            if ((ext != ".LNK") && (ext != ".URL"))
                throw new ArgumentException("The path of the shortcut must have the extension .lnk or .url.");

            //Path where the shortcut must be created, path to the game / program that must be started
            string script = String.Format(
              @"Dim WSHShell
                Set WSHShell = WScript.CreateObject({0}WScript.Shell{0})
                Dim Shortcut
                Set Shortcut = WSHShell.CreateShortcut({0}{1}{0})
                Shortcut.TargetPath = {0}{2}{0}
                Shortcut.WorkingDirectory = {0}{3}{0}
                Shortcut.Arguments = {0}{4}{0}
                Shortcut.IconLocation = {0}{2},0{0}
                Shortcut.Save",
                "\"", EscapeVBScriptString(nPath), EscapeVBScriptString(nTarget), EscapeVBScriptString(Path.GetDirectoryName(nTarget)), EscapeVBScriptString(arguments));

            //Send to function VBS script
            ExecuteVBScript(script);
        }
	
        public static void DeleteShortCutFolder(string shortcutFolder)
        {
           
            // The script is built only if the folder exists when checked.
            // FileSystemObject.DeleteFolder then removes it along with its contents.
            if (Directory.Exists(shortcutFolder))
            {
                string script = String.Format(
                   @"Dim WSHShell
                Sub DeleteAFolder(folder)
                    Dim fso
                    Set fso = CreateObject({0}Scripting.FileSystemObject{0})
                    fso.DeleteFolder(folder)
                End Sub
                DeleteAFolder({0}{1}{0})",
                 "\"", EscapeVBScriptString(shortcutFolder));

                //Send to function VBS script
                ExecuteVBScript(script);
            }
            
        }
	
	public static void DeleteShortCutWindowsAPI(string shortcutFolder)
        {
            if (Directory.Exists(shortcutFolder))
            {
                // Deletes the folder recursively in-process. Directory.Delete throws on failure,
                // and nothing here catches it, unlike the script route.
                Directory.Delete(shortcutFolder, true);
            }
        }

        //Doubles quotes so a value stays inside its VBScript string literal
        private static string EscapeVBScriptString(string value)
        {
            // Doubling quotes keeps a value inside its literal, so C:\My "Games" becomes C:\My
            // ""Games"". A null value stays null, and String.Format renders it as an empty string.
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        private static void ExecuteVBScript(string Script)
        {
            try
            {
                //File creation
                string tempPath = Path.GetTempFileName();
                // GetTempFileName creates an empty file, and Move renames it so it ends in .vbs.
                // The first argument is evaluated before the assignment inside the second, so the
                // old name is the source and the new one the destination.
                File.Move(tempPath, tempPath = tempPath + ".vbs");
                // Encoding.Unicode writes UTF-16 with a byte-order mark, so non-ASCII characters
                // in paths reach the script unchanged.
                File.WriteAllText(tempPath, Script, Encoding.Unicode);

                Process process = new Process();

                // The script file itself is started, and its .vbs extension decides which host
                // runs it.
                process.StartInfo.FileName = tempPath;
                process.Start();
                // Blocks until the script ends, so the temp file is deleted only after use and the
                // shortcut change is finished when the caller continues.
                process.WaitForExit();

                //Delete the file
                File.Delete(tempPath); 
            }
            catch(Exception)
            {
            }
        }

    }
}
