namespace BrivoTra.Services
{
    /// <summary>
    /// Path and command-line parameters of a prerequisite; both are fixed at construction and
    /// read-only afterwards.
    /// </summary>
    public class PreReqs
    {
        string _sFilePath = "";
        string _sParams = "";

        public string GetFilePath
        {
            get
            {
                return _sFilePath;                
            }
        }

        public string GetFileParams
        {
            get
            {
                return _sParams;
            }
        }

        public PreReqs(string nFilePath, string sParams)
        {
            _sFilePath = nFilePath;
            _sParams = sParams;
        }
    }
}
