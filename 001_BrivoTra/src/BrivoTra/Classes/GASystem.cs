/*
 * Reads a compressed file index from an archive's first volume into a GAFolder tree, then extracts
 * files from the numbered volumes into the local install folder. The constructor runs once per
 * process: it sets the static Instance, parses the index, and records each entry's folder path and
 * size. ExtractArchive picks the configured container part that matches a prefix and walks the
 * tree through ExtractFolder to ExtractFile. ExtractFile reads each entry's header, inflates or
 * copies its bytes, and raises OnFileExtracted; OnExtractedComplete follows when a part finishes.
 */
using System;
using BrivoTra.Services;
using System.Text;
using System.IO;
using BrivoTra.Classes.XMLObjects;
using System.Collections.Generic;
using Ionic.Zlib;
using System.Windows;

namespace BrivoTra.Classes
{
    public class GASystem
    {
        public static byte[] _fileMagic = new byte[] { 0x36, 0x31, 0x6F, 0x67 };
        public static int _folderVersion = 0x67616D9A;
        public static int _folderMagic = 0x67616D69;
        private GAFolder _root = new GAFolder("ROOT");
        private int _version = 0;
        private int _filecount = 0;
        private string _basePath = "";
        private string _prefix = "";
        /// <summary>
        /// Set by the first constructor call that passes the prefix check; later constructions
        /// return early and leave their own tree empty.
        /// </summary>
        public static GASystem Instance = null;
        /// <summary>
        /// Sum of every index entry's uncompressed size, accumulated while the index is parsed.
        /// </summary>
        public int realFilesSizes = 0;
        private int _magic = 0;
        private CRC32 _crc = new CRC32();

        public delegate void ExtractedFile(string file, int filesize);
        public delegate void ExtractedComplete();

        public event ExtractedFile OnFileExtracted;
        public event ExtractedComplete OnExtractedComplete;

        /// <summary>
        /// Part names that have already failed once, so each part reports at most one extraction
        /// error to tracking.
        /// </summary>
        private Dictionary<string, bool> ErrorList = new Dictionary<string, bool>();

        /// <summary>
        /// Parses the whole index eagerly; a missing index file shows a message and ends the
        /// process, while a wrong magic or version throws.
        /// </summary>
        public GASystem(string BasePath, string Prefix)
        {
            if (Instance != null)
                return;

            // A prefix that carries a file extension returns before Instance is set, leaving this
            // object with no index.
            if (!string.IsNullOrEmpty(Path.GetExtension(Prefix).Replace(".", "")))
                return;

            Instance = this;

            _basePath = BasePath;
            _prefix = Prefix;

            // The index lives in volume zero, e.g. prefix data gives data_00.ga under BasePath.
            string fileindex = _prefix + "_00.ga";
            if (!File.Exists(Path.Combine(BasePath, fileindex)))
            {
                MessageBox.Show(ResourceService.GetString("CorruptDownload"));
                Application.Current.Shutdown();
                Environment.Exit(0);
                return;
            }

            // Open the file
            FileStream fstream = new FileStream(Path.Combine(BasePath, fileindex), FileMode.Open);

            // Create a binary reader at the current position
            BinaryReader reader = new BinaryReader(fstream);

            // Read some header informations
            _magic = reader.ReadInt32();
            _version = reader.ReadInt32();

            // Check the magic
            if (_magic != _folderMagic)
                throw new Exception("Index-File " + fileindex + " is corrupt");
            if (_version != _folderVersion)
                throw new Exception("Index-File " + fileindex + " have unsupported version " + _version);

            reader.ReadInt32(); // Skip some integer
            reader.ReadInt32(); // Skip another integer
            char[] data = new char[0x8B];
            data = reader.ReadChars(0x8B);

            Int32 filelistpos = reader.ReadInt32();
            Int32 fileCount = reader.ReadInt32();

            _filecount = fileCount;

            // If the file is smaller than 18 bytes, it cannot hold a file list
            if (fstream.Length < 18)
                throw new Exception("File List File is EOF#1");

            fstream.Position = 171;
            ZlibStream gzip = new ZlibStream(fstream, CompressionMode.Decompress);

            // Each entry is taken as exactly 296 decompressed bytes; the inner loop keeps reading
            // because a single Read may return fewer bytes, and running out of data before an
            // entry is complete throws.
            for (int i = 1; i <= fileCount; i++)
            {
                byte[] buffer = new byte[360];

                int bytesRead = 0;
                do
                {
                    int read = gzip.Read(buffer, bytesRead, 296 - bytesRead);
                    if (read == 0)
                        throw new Exception("File List File is EOF#2");
                    bytesRead += read;
                } while (bytesRead < 296);

                FileEntry entry = (FileEntry)ByteArrayToStruct(buffer, 0, typeof(FileEntry));

                // Split it
                string[] path = entry.filePath.Split('\\');

                // Find the folder
                GAFolder folder = _root;
                // Every path segment except the last becomes a folder, e.g. a\b\c.txt creates or
                // reuses a, then b, and c.txt is the file added there.
                for (int j = 0; j < path.Length - 1; j++)
                    folder = folder.CreateFolder(path[j]);

                realFilesSizes += entry.realsize;

                // Now create the file
                folder.AddFile(new GAFile(entry));
            }

            // Close stream
            reader.Close();
            fstream.Close();
        }

        public void ExtractArchive(XO_ContainerBox part)
        {
            // A part with one volume whose prefix contains a dot names a single loose file, which
            // is moved into its configured subfolder rather than unpacked.
            if (part._Count == 1 && part._Prefix.Contains("."))
            {
                foreach (XO_ContainerPart filter in ResourceService.ClientContainerParts)
                {
                    if (filter.Filename == part._Prefix)
                    {
                        if (!string.IsNullOrEmpty(filter.nPath))
                        {
                            string newPath = filter.nPath.TrimEnd('\\');
                            string currentFilePath = StateService.LocalInstallPath + Path.DirectorySeparatorChar + newPath + Path.DirectorySeparatorChar + filter.Filename;
                            string oldLocation = StateService.LocalInstallPath + Path.DirectorySeparatorChar + filter.Filename;

                            if(!Directory.Exists(Path.GetDirectoryName(currentFilePath)))
                                UtilService.CreateDirectoryRecursively(Path.GetDirectoryName(currentFilePath));

                            try
                            {
                                // Any existing copy at the destination is deleted first because
                                // File.Move fails when the target already exists.
                                if (File.Exists(oldLocation) && File.Exists(currentFilePath))
                                {
                                    File.Delete(currentFilePath);
                                }

                                File.Move(oldLocation, currentFilePath);
                            }
                            catch (Exception e)
                            {
                                // A failed move returns without raising OnExtractedComplete.
                                return;
                            }
                        }
                        OnExtractedComplete?.Invoke();
                        return;
                    }
                }
            }

            try
            {
                foreach (XO_ContainerPart filter in ResourceService.ClientContainerParts)
                {
                    if (filter.Prefix == part._Prefix)
                    {
                        // Extracts the whole tree for the matching part; the part only supplies
                        // the name used for error tracking.
                        ExtractFolder(this._root, filter);

                        if (!filter.shallKeepAfterExtract)
                        {
                            // Volumes are matched by the pattern prefix_*.ga; each delete is
                            // retried while the file still exists, and the first failing delete
                            // gives up on that file.
                            foreach (string removeFiles in Directory.GetFiles(StateService.LocalInstallPath + Path.DirectorySeparatorChar, filter.Prefix + "_*.ga"))
                            {
                                while (File.Exists(removeFiles))
                                {
                                    try
                                    {
                                        File.Delete(removeFiles);
                                    } catch (Exception e) { break; }
                                }
                            }
                        }
                        OnExtractedComplete?.Invoke();
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from extraction or cleanup are only written to debug output, and
                // OnExtractedComplete is not raised in that case.
                System.Diagnostics.Debug.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        // This methods extracts the files recursively
        private void ExtractFolder(GAFolder folder, XO_ContainerPart part)
        {
            foreach (GAFile file in folder.Files)
            {
                ExtractFile(file, part.Filename);
            }

            // Folders builds a new list on each access, so the count and the indexer each read a
            // fresh snapshot of the subfolder dictionary.
            for (int i = 0; i < folder.Folders.Count; i++)
            {
                ExtractFolder(folder.Folders[i], part);
            }
        }

        // Gets the directory from the path
        public GAFolder GetFolderFromPath(string path)
        {
            // The first segment is skipped, so a path that starts with the root's own name works,
            // e.g. ROOT\a\b walks to a then b; a missing name throws from the dictionary indexer.
            string[] spath = path.Split('\\');

            GAFolder folder = _root;
            for (int i = 1; i < spath.Length; i++)
            {
                folder = folder[spath[i]];
            }

            return folder;
        }

        // Decompresses zlib'ed files
        public static void DecompressInflate(byte[] in_data, int in_csize, int in_size, byte[] out_data)
        {
            // Inflates the whole buffer in one call: in_csize bytes are fed in and up to in_size
            // bytes are written to out_data.
            ZlibCodec compressor = new ZlibCodec();

            compressor.InputBuffer = in_data;
            compressor.AvailableBytesIn = in_csize;
            compressor.TotalBytesIn = 0;

            compressor.OutputBuffer = out_data;
            compressor.AvailableBytesOut = in_size;
            compressor.TotalBytesOut = 0;

            int err = compressor.InitializeInflate();

            if (err != 0)
                throw new Exception(String.Format("Error InflateInit - {0}", err));

            // With Finish, success means the zlib stream ended (code 1); anything else, such as
            // truncated input or too small an output buffer, throws.
            err = compressor.Inflate(FlushType.Finish);

            if (err != 1)
                throw new Exception(String.Format("Error while Inflating File: {0}", err));

            compressor.EndInflate();
        }

        public void ExtractFile(GAFile file, string partname)
        {
            FileStream fstreamBackup = null;
            FileStream fstream = null;

            try
            {
                // Open the file
                int bytes_to_read = file.CompressedSize;
                // Volumes are numbered from one on disk, so VolumeIndex 0 reads prefix_01.ga and
                // VolumeIndex 9 reads prefix_10.ga.
                int volume = file.VolumeIndex + 1;

                string currentFilePath = Path.Combine(Path.Combine(StateService.LocalInstallPath, file.Path), file.Name);
                string currentDirectoryPath = StateService.LocalInstallPath + Path.DirectorySeparatorChar + file.Path;

                // Both the target file and its folder must resolve inside the install folder, so
                // entry paths whose .. segments climb above it are rejected before anything is
                // written.
                if (!IsInsideFolder(StateService.LocalInstallPath, currentFilePath) ||
                    (file.Path != "" && !IsInsideFolder(StateService.LocalInstallPath, currentDirectoryPath)))
                    throw new IOException("Archive entry " + file.Path + "\\" + file.Name + " lies outside the install folder");

                // The path is recorded before the existence check; an existing file returns here,
                // the finally block still runs, and OnFileExtracted is not raised for it.
                StateService.FilePaths.Add(currentFilePath);
                if (File.Exists(currentFilePath))
                    return;

                // FileShare.ReadWrite on both streams lets other handles keep the volume and the
                // target open while extraction runs.
                fstreamBackup = new FileStream(Path.Combine(_basePath, _prefix + (volume <= 9 ? "_0" : "_") + volume + ".ga"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                if (file.Path != "")
                    Directory.CreateDirectory(currentDirectoryPath);

                fstream = new FileStream(currentFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);

                // If the file is seeked, seek
                if (fstreamBackup.CanSeek)
                {
                    // The entry's offset points at its 4-byte header inside the volume.
                    fstreamBackup.Position = file.Offset;
                }

                // Read the file header
                byte[] file_header = new byte[4];
                ReadExact(ref fstreamBackup, ref file_header, 4);

                // Verify file magic
                for (int i = 0; i < GASystem._fileMagic.Length; i++)
                    if (file_header[i] != GASystem._fileMagic[i])
                        throw new Exception();

                // Okay the file is good now
                int in_file_size = bytes_to_read;

                int chunk_size = 512;
                byte[] buffer = new byte[chunk_size];

                // Compressed entries are read whole into memory and inflated to exactly RealSize
                // bytes; stored entries are streamed over CompressedSize bytes in 512-byte chunks.
                if (file.StoreInfo == StoreInfo.COMPRESSED)
                {
                    byte[] in_data = new byte[file.CompressedSize];
                    byte[] out_data = new byte[file.RealSize];

                    ReadExact(ref fstreamBackup, ref in_data, file.CompressedSize);
                    DecompressInflate(in_data, file.CompressedSize, file.RealSize, out_data);

                    fstream.Write(out_data, 0, file.RealSize);
                    fstream.Flush();
                }
                else
                {
                    // Now copy it to the target directory!
                    CopyStream(fstreamBackup, fstream, (int)bytes_to_read);
                    fstream.Flush();
                }
            }
            catch (Exception Exp)
            {
                // Only the first failure for each part name is sent to tracking.
                if (!ErrorList.ContainsKey(partname))
                {
                    if (StateService.TrackingEnabled && Exp != null)
                    {
                        TrackingService.ExtractError(Exp, partname, file.Name);
                    }
                    ErrorList.Add(partname, true);
                }
            }
            finally
            {
                if (fstreamBackup != null)
                    fstreamBackup.Close();

                if (fstream != null)
                    fstream.Close();
            }

            // Raised after both success and a caught failure, with RealSize taken from the index
            // rather than the bytes actually written.
            OnFileExtracted(file.Name, file.RealSize);
        }

        // Checks whether a path resolves to the base folder or a location below it
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Both paths are made absolute and stripped of trailing separators; the StartsWith
            // test appends a separator so C:\Game2\x is not treated as inside C:\Game.
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string full = Path.GetFullPath(path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            return string.Equals(full, root, StringComparison.OrdinalIgnoreCase) ||
                   full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        // Reads 'count' bytes from the stream
        public void ReadExact(ref FileStream stream, ref byte[] buffer, int count)
        {
            int offset = 0;
            do
            {
                // Loops because Read may return fewer bytes than requested; reaching end of stream
                // before count bytes throws EndOfStreamException.
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    throw new EndOfStreamException();
                offset += read;

            } while (offset < count);
        }

        // Root directory
        public GAFolder Root
        {
            get
            {
                return this._root;
            }
        }
        // Version
        public int Version
        {
            get
            {
                return this._version;
            }
        }
        // Filecount
        public int FileCount
        {
            get
            {
                return this._filecount;
            }
        }

        private static object ByteArrayToStruct(byte[] array, int offset, Type structType)
        {
            // Only sequential-layout structs are accepted, since the byte copy relies on fields
            // following in declaration order.
            if (structType.StructLayoutAttribute.Value != System.Runtime.InteropServices.LayoutKind.Sequential)
                throw new ArgumentException("structType is not a structure and not sequential.");
            int bufferLength = System.Runtime.InteropServices.Marshal.SizeOf(structType);
            if (array.Length < offset + bufferLength)
                throw new ArgumentException("Byte-Array has wrong size.");
            byte[] buffer = new byte[bufferLength];
            Array.Copy(array, offset, buffer, 0, bufferLength);
            // The copy is pinned so PtrToStructure reads from a fixed address; the handle is freed
            // right after marshalling.
            System.Runtime.InteropServices.GCHandle pinningHandle = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
            object obj = System.Runtime.InteropServices.Marshal.PtrToStructure(pinningHandle.AddrOfPinnedObject(), structType);
            pinningHandle.Free();
            return obj;
        }

        private void CopyStream(System.IO.Stream from, System.IO.Stream to, int count)
        {
            int bytesleft = count;
            int chunk_size = 512;
            byte[] chunk = new byte[chunk_size];

            while (bytesleft > 0)
            {
                // The last chunk shrinks to what remains, e.g. count 1300 reads 512, 512, then
                // 276; a short read just loops again, and end of stream throws.
                if (bytesleft < chunk_size)
                    chunk_size = bytesleft;

                int bytesRead = from.Read(chunk, 0, chunk_size);
                if (bytesRead == 0)
                    throw new EndOfStreamException();

                bytesleft -= bytesRead;
                to.Write(chunk, 0, bytesRead);
                to.Flush();
            }
        }
    }
}
