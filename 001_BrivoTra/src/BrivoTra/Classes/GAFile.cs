using System.Runtime.InteropServices;

namespace BrivoTra.Classes
{
    /// <summary>
    /// How a file's bytes are kept in its volume.
    /// </summary>
    public enum StoreInfo
    {
        STORED = 0,
        COMPRESSED = 1
    }

    /// <summary>
    /// One record of the index file's zlib-compressed file list, 296 bytes each. filePath holds
    /// folder and name, separated by '\'.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Size = 296)]
    public struct FileEntry
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string filePath;
        public int realsize;
        public int compressedsize;
        public int offset;
        public int volumeindex;
        public StoreInfo storeinfo;
    }

    /// <summary>
    /// A file of the archive, taken from its index record.
    /// </summary>
    public class GAFile
    {
        public GAFile(FileEntry entry)
        {
            int pos = entry.filePath.LastIndexOf('\\');
            Name = entry.filePath.Substring(pos + 1);
            Path = pos < 0 ? "" : entry.filePath.Substring(0, pos);
            RealSize = entry.realsize;
            CompressedSize = entry.compressedsize;
            Offset = entry.offset;
            VolumeIndex = entry.volumeindex;
            StoreInfo = entry.storeinfo;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public int RealSize { get; private set; }
        public int CompressedSize { get; private set; }
        public int Offset { get; private set; }
        public int VolumeIndex { get; private set; }
        public StoreInfo StoreInfo { get; private set; }
    }
}
