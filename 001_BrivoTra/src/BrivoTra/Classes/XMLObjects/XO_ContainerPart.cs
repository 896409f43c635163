using System.Threading;

namespace BrivoTra.Classes.XMLObjects
{
    /// <summary>
    /// One file of a client container: where it is served, where it lands and how much of it is
    /// there.
    /// </summary>
    public class XO_ContainerPart
    {
        internal string RemotePath;
        internal string Filename;
        internal string Prefix;
        /// <summary>
        /// The part's number, the order in which parts are queued.
        /// </summary>
        internal int Offset;
        internal string nPath;
        internal bool shallKeepAfterExtract;
        internal bool AlreadyExtracted = false;
        internal string LocalPath;
        internal long LocalContentLength = 0;
        internal long RemoteContentLength = 0;
        internal ResumableDownloader Downloader;
        internal Thread DownloadThread;

        public XO_ContainerPart(string PartURL, string Offset, string prefix, string sPath, bool keepAfterExtract)
        {
            RemotePath = PartURL;
            // The file name is the URL's last segment, e.g. "client_03.ga".
            Filename = PartURL.Substring(PartURL.LastIndexOf('/') + 1);
            this.Offset = int.Parse(Offset);
            Prefix = prefix;
            nPath = sPath;
            shallKeepAfterExtract = keepAfterExtract;
        }
    }

    /// <summary>
    /// One Part element of the configuration: the container name and how many files it has.
    /// </summary>
    public class XO_ContainerBox
    {
        internal string _Prefix;
        internal int _Count;

        public XO_ContainerBox(string sPrefix, int nCount)
        {
            _Prefix = sPrefix;
            _Count = nCount;
        }
    }
}
