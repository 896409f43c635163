/*
 * Holds one node of an in-memory folder tree: each folder keeps its name, its subfolders keyed by
 * name, and an ordered list of files. Callers build the tree by chaining CreateFolder from a root
 * and attaching files to the last folder reached.
 */
namespace BrivoTra.Classes
{
    using System.Collections.Generic;

    public class GAFolder
    {
        private string _name;
        private Dictionary<string, GAFolder> _subfolders = new Dictionary<string, GAFolder>();
        private List<GAFile> _files = new List<GAFile>();

        public GAFolder(string Name)
        {
            this._name = Name;
        }

        /// <summary>
        /// Get-or-create: a repeated name returns the existing subfolder, so walking the same path
        /// twice does not duplicate branches.
        /// </summary>
        public GAFolder CreateFolder(string Name)
        {
            if (!this._subfolders.ContainsKey(Name))
            {
                this._subfolders.Add(Name, new GAFolder(Name));
            }
            return this._subfolders[Name];
        }

        public void AddFile(GAFile file)
        {
            this._files.Add(file);
        }

        /// <summary>
        /// Linear scan that returns the first file whose name matches exactly, or null; AddFile
        /// does not reject duplicate names.
        /// </summary>
        public GAFile GetFile(string filename)
        {
            foreach (var file in this._files)
            {
                if (file.Name == filename)
                {
                    return file;
                }
            }

            return null;
        }

        public GAFolder this[string Name]
        {
            get
            {
                return this._subfolders[Name];
            }
        }

        public List<GAFile> Files
        {
            get
            {
                return _files;
            }
        }

        public List<GAFolder> Folders
        {
            get
            {
                return new List<GAFolder>(_subfolders.Values);
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }
    }
}
