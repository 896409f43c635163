/*
 * Unpacks a split zip archive whose parts sit in a target folder as "<name>_NN.ga" files, then
 * adjusts the extracted tree from a settings part. The constructor reads the "_00" settings file
 * and lists the parts, so both must exist by then. StartDecompression renames the data parts to
 * "<name>", "<name>.z01", "<name>.z02" and so on, extracts each entry that resolves inside the
 * target folder, runs ApplySettings, deletes the parts and undoes the placeholder names. Progress
 * is reported through the two events, and each step is logged through Tracking.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ionic.Zip;
using BrivoTra;

class DotNetZip_UnzipDirectory
{
    #region messy Stuff
    /// <summary>
    /// Marker inside file names that is removed again after extraction, for example
    /// "a.cfg.talmeniaDWLtempFileEnding" becomes "a.cfg".
    /// </summary>
    static string talmeniaDWLtempFileEnding = ".talmeniaDWLtempFileEnding";
    /// <summary>
    /// Marker inside folder names that is turned back into ".", for example
    /// "talmeniaDWLtempDirFixgit" becomes ".git".
    /// </summary>
    static string talmeniaDWLtempDirFix = "talmeniaDWLtempDirFix";

    #endregion messy Stuff
#pragma warning disable 0067
#pragma warning disable 0169



    #region Events / Delegates
    /// <summary>
    /// Raised from ExtractProgress once per written entry, with the entry name as stored in the
    /// archive.
    /// </summary>
    public delegate void ExtractedFile(string file, int filesize);
    public event ExtractedFile OnFileExtracted;

    /// <summary>
    /// Raised at the end of DecompressToDirectory, after cleanup and placeholder renaming, and only
    /// when a handler is attached.
    /// </summary>
    public delegate void ExtractedComplete();
    public event ExtractedComplete OnExtractedComplete;
    #endregion Events / Delegates


#pragma warning restore 0067
#pragma warning restore 0169

    #region vars

    private string sTargetDirectory;

    private String[] sSettings;

    /// <summary>
    /// Sorted paths of all "&lt;name&gt;_*.ga" parts; DecompressToDirectory writes the renamed
    /// paths back so that cleanup deletes the files under their new names.
    /// </summary>
    private String[] sZipFilesList;

    /// <summary>
    /// Base name with a trailing underscore, e.g. "pack" is held as "pack_".
    /// </summary>
    string sInputFileName;

    string sMainSettingsFile;

    /// <summary>
    /// Number of data parts from the "unz" setting; zero when that line is absent.
    /// </summary>
    private int iZipFileCounter;
    private int iClientFilesCounter;

    /// <summary>
    /// Both dictionaries are keyed 0, 1, 2 and so on in read order, which lets ApplySettings walk
    /// them with a plain index.
    /// </summary>
    Dictionary<int, string> sRenamingList;
    Dictionary<int, string> sAddDirList;


    static string sZipfileEnding = ".ga";

    #endregion vars


    /// <summary>
    /// Example: target "/tmp/out" and name "pack" give "/tmp/out/", "pack_" and the settings file
    /// "pack_00.ga". The fields must be set before ReadSettingsFile and GetZipFileList run, and a
    /// missing settings file or a non-numeric count throws out of the constructor.
    /// </summary>
    public DotNetZip_UnzipDirectory(string sTargetDirectory, String sInputFileName)
    {
        sMainSettingsFile = "";

        sRenamingList = new Dictionary<int, string>();
        sAddDirList = new Dictionary<int, string>();

        this.sTargetDirectory = sTargetDirectory + Path.DirectorySeparatorChar;

        this.sInputFileName = sInputFileName + "_";

        this.sMainSettingsFile = this.sInputFileName + "00"+ sZipfileEnding;


        Tracking.writeLog( "target directory : "+ this.sTargetDirectory);
        Tracking.writeLog("input name : " + this.sInputFileName);
        Tracking.writeLog("settings file : " + this.sMainSettingsFile);

        ReadSettingsFile();

        GetZipFileList();



    }

    public void StartDecompression()
    {
        DecompressToDirectory();
    }

    /// <summary>
    /// Creates the addDir folders first, then performs each "from|to" rename relative to the target
    /// folder, skipping any path that resolves outside it.
    /// </summary>
    public void ApplySettings()
    {
        try
        {
            Tracking.writeLog("apply setting : adding directories");
            for (int i = 0; i < sAddDirList.Count; i++)
            {
                if (!IsInsideTargetDirectory(sAddDirList[i]))
                {
                    Tracking.writeLog("skipping directory outside target directory : " + sAddDirList[i]);
                    continue;
                }

                Directory.CreateDirectory(sAddDirList[i]);

                Tracking.writeLog("adding directory : " + sAddDirList[i]);

            }

            Tracking.writeLog("apply setting : rename file");
            for (int i = 0; i < sRenamingList.Count; i++)
            {
                // An entry without '|' makes the index 1 access throw, which lands in the outer
                // catch.
                string[] sFileFrom_to = sRenamingList[i].Split('|');

                if (!IsInsideTargetDirectory(this.sTargetDirectory + sFileFrom_to[0]) ||
                    !IsInsideTargetDirectory(this.sTargetDirectory + sFileFrom_to[1]))
                {
                    Tracking.writeLog("skipping rename outside target directory : " + sRenamingList[i]);
                    continue;
                }

                string sFIleName = sFileFrom_to[1];

                // Only a backslash counts as a folder separator here; e.g. "sub\b.txt" gives pos
                // 3, so the folder "sub\" is created under the target before the move.
                int pos = sFIleName.LastIndexOf('\\');

                string dunno = sFIleName;

                Tracking.writeLog("apply setting : renaming file " + dunno);
                if (pos != -1)
                {

                    dunno = sFIleName.Substring(pos + 1);
                    sFIleName = sFIleName.Substring(0, pos + 1);

                    if (!Directory.Exists(this.sTargetDirectory + sFIleName))
                    {
                        Directory.CreateDirectory(this.sTargetDirectory + sFIleName);
                    }

                }
                else
                {
                    sFIleName = "\\";
                }
                // File.Move throws if the destination already exists or the source is missing;
                // that rename is logged and skipped, and the others still run.
                try
                {
                    File.Move(this.sTargetDirectory + sFileFrom_to[0], this.sTargetDirectory + sFileFrom_to[1]);
                }
                catch (Exception e)
                {
                    Tracking.writeLog("error on apply setting : " + e.Message);
                    continue;
                }


                Tracking.writeLog("renamed file : "+this.sTargetDirectory + sFileFrom_to[0]+" to " + this.sTargetDirectory + sFileFrom_to[1]);
            }
        }
        catch (Exception e)
        {
            // Errors are only logged, and one outside a rename skips all directories and renames
            // not yet handled.
            Tracking.writeLog("error on apply setting : "+e.Message);
            Tracking.writeLog("error on apply setting : " + e.StackTrace);
        }
    }

    public int GetFilesNumInClient()
    {
        return iClientFilesCounter;
    }

    /// <summary>
    /// GetFullPath resolves ".." before the case-insensitive prefix test, and the base keeps its
    /// trailing separator, so for "C:\out\" both "C:\out\..\x" (which becomes "C:\x") and the
    /// sibling "C:\out2\a" fail.
    /// </summary>
    private bool IsInsideTargetDirectory(string sPath)
    {
        string sBase = Path.GetFullPath(this.sTargetDirectory);
        string sFull = Path.GetFullPath(sPath);
        return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
    }

    #region Unzip methonds
    /// <summary>
    /// Each line is split on ':' and only the first two pieces are used, so a value cannot contain
    /// a colon. Unknown keys are ignored, addDir values are stored already prefixed with the target
    /// folder, and ren values stay relative.
    /// </summary>
    private void ReadSettingsFile()
    {
        sSettings = File.ReadAllLines(this.sTargetDirectory + this.sMainSettingsFile);
        string sLogAdditionText = "read settings";
        for (int i = 0; i < sSettings.Length; i++)
        {

            string[] sLine = sSettings[i].Split(':');

            switch (sLine[0])
            {
                case "addDir":
                    sAddDirList.Add(sAddDirList.Count, this.sTargetDirectory + sLine[1]);
                    Tracking.writeLog(sLogAdditionText + " - addDir : " + sLine[1]);
                    break;
                case "ren":
                    sRenamingList.Add(sRenamingList.Count, sLine[1]);
                    Tracking.writeLog(sLogAdditionText + " - ren : " + sLine[1]);
                    break;
                case "unz":
                    iZipFileCounter = int.Parse(sLine[1]);
                    Tracking.writeLog(sLogAdditionText + " - unzip file number : " + sLine[1]);
                    break;
                case "fil":
                    iClientFilesCounter = int.Parse(sLine[1]);
                    Tracking.writeLog(sLogAdditionText + " - client file number : " + sLine[1]);
                    break;
            }
        }
    }

    private void GetZipFileList()
    {
        // Index 0 is taken to be the "_00" settings part, so the data parts start at index 1.
        // Only this container's parts are listed, sorted by name, since not every file system
        // lists files in name order.
        this.sZipFilesList = Directory.GetFiles(this.sTargetDirectory, this.sInputFileName + "*" + sZipfileEnding);
        Array.Sort(this.sZipFilesList, StringComparer.Ordinal);

        Tracking.writeMultipleLogs(this.sZipFilesList, "found zipfiles");
    }

    public void ExtractProgress(Object sender,ExtractProgressEventArgs e)    {


        if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
        {
            // Raised once per entry after it is written, with its size narrowed to int.
            this.OnFileExtracted(e.CurrentEntry.FileName, (int)e.CurrentEntry.UncompressedSize);

            Tracking.writeLog("extracted file zip file : " + e.CurrentEntry.FileName);

        }
    }

    /// <summary>
    /// Needs at least iZipFileCounter + 1 listed files, since indexes 1 up to iZipFileCounter are
    /// read directly.
    /// </summary>
    private void DecompressToDirectory()
    {
        // Example with name "pack" and unz 3: pack_01.ga becomes "pack", pack_02.ga becomes
        // "pack.z01" and pack_03.ga becomes "pack.z02"; the archive is then opened under the bare
        // name.
        string sTest = this.sZipFilesList[1];
        string sNewName = this.sInputFileName.TrimEnd('_');

        File.Move(sTest, this.sTargetDirectory + sNewName);
        sZipFilesList[1] = this.sTargetDirectory + sNewName;


        // j is one behind i because the first data part takes the bare name; PadLeft keeps two
        // digits while j is below 100.
        for (int i = 2; i <= this.iZipFileCounter; i++)
        {
            int j = i - 1;
            string sNewInNewType = j.ToString().PadLeft(2, '0');

            sTest = this.sZipFilesList[i];
            sNewName = this.sInputFileName.TrimEnd('_') + ".z" + sNewInNewType;

            File.Move(sTest, this.sTargetDirectory + sNewName);
            sZipFilesList[i] = this.sTargetDirectory + sNewName;

            Tracking.writeLog("renaming zip file : " + sTest + " to " + this.sTargetDirectory + sNewName);
        }

        using (ZipFile zip = ZipFile.Read(this.sTargetDirectory + this.sInputFileName.TrimEnd('_')))
        {
            zip.ExtractProgress += ExtractProgress;

            foreach (ZipEntry e in zip)
            {
                try
                {
                    // Entries whose names resolve outside the target folder, such as ones
                    // containing "..", are skipped; a failing entry is logged and the rest still
                    // extract.
                    if (!IsInsideTargetDirectory(this.sTargetDirectory + e.FileName))
                    {
                        Tracking.writeLog("skipping entry outside target directory : " + e.FileName);
                        continue;
                    }

                    e.Extract(this.sTargetDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (Exception exc)
                {
                    Tracking.writeLog("error on extraction file: " + e.FileName);
                    Tracking.writeLog("error on extraction : " + exc.Message);
                }
            }

        }

        Tracking.writeLog("start apply settings");
        ApplySettings();

        Tracking.writeLog("start cleanup");
        // Deletes each listed path that still exists, including the settings part at index 0 and
        // any parts beyond the counter, which were never renamed.
        for (int i = 0; i < this.sZipFilesList.Length; i++)
        {
            if (File.Exists(this.sZipFilesList[i]))
            {
                File.Delete(this.sZipFilesList[i]);
                Tracking.writeLog("deleted zip file : " + this.sZipFilesList[i]);
            }
        }

        // Placeholder names are undone only after ApplySettings, so rename entries have to use the
        // placeholder names as they were extracted.
        ResetFilesAndDirectoriesCompressChanges(sTargetDirectory);


        if (this.OnExtractedComplete != null)
        {
            this.OnExtractedComplete();
        }
    }


    /// <summary>
    /// Works in two passes: first each file whose own name holds the file marker is renamed, with
    /// every marker removed from its path. Then the files are listed again, so that the folder pass
    /// sees the new names.
    /// </summary>
    private void ResetFilesAndDirectoriesCompressChanges(string sInputDirectory)
    {
        string[] sAllFiles;

        sAllFiles = Directory.GetFiles(sInputDirectory, "*.*",
             System.IO.SearchOption.AllDirectories);

        Tracking.writeLog("start undoing temp changing files and directories");

        foreach (string item in sAllFiles)
        {
            char[] charSeparators = new char[] { '/', '\\' };
            string[] SplittedPath = item.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);

            if (SplittedPath[SplittedPath.Length - 1].Contains(talmeniaDWLtempFileEnding))
            {
                Tracking.writeLog("changing file back to have no file ending : " +item );
                File.Move(item, item.Replace(talmeniaDWLtempFileEnding, ""));
            }
        }

        sAllFiles = Directory.GetFiles(sInputDirectory, "*.*",
             System.IO.SearchOption.AllDirectories);


        foreach (string item in sAllFiles)
        {
            char[] charSeparators = new char[] { '/', '\\' };
            string[] SplittedPath = item.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);

            string dirPath = "";


            // Rebuilds the parent folder path of the file, up to the first placeholder folder,
            // so that folder is renamed with everything below it.
            for (int i = 0; i < SplittedPath.Length-1; i++)
            {
                dirPath += SplittedPath[i] + Path.DirectorySeparatorChar;
                if (SplittedPath[i].Contains(talmeniaDWLtempDirFix)) break;
            }

            if (dirPath.Contains(talmeniaDWLtempDirFix))
            {
                try
                {
                    // Once a folder has moved, later files from the same listing point into a path
                    // that no longer exists, so their Directory.Move throws and is only logged.
                    Directory.Move(dirPath, dirPath.Replace(talmeniaDWLtempDirFix, "."));
                    Tracking.writeLog("renamed directory with placeholder : " + dirPath);
                }
                catch (Exception e)
                {
                    Tracking.writeLog("could not rename dir : " + item+" msg :"+e.Message);
                }
            }
        }
        Tracking.writeLog("done undoing temp changing files and directories");
    }

    #endregion Unzip methonds
}
