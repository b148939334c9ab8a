/*
 * Stores one raw command line and the work item type chosen for it, and on request sorts the
 * quoted paths in that command line into lists by the GUID marker that comes right before each
 * path. Callers set CommandLine first, then call ParsePathsToLists, then read the lists.
 */
using tbmgr.Service;
using System;
using System.Collections.Generic;


namespace tbmgr.Service
{
    public class FileFolderCmdParam
    {
        private string _commandLine;
        private TBProxy.TbWorkItemType _workItemType;

        // These lists are constructed when ParsePathsToLists() is called.
        private List<string> _encryptedFolders;
        private List<string> _nonEncryptedFolders;
        private List<string> _encryptedFiles;
        private List<string> _nonEncryptedFiles;
        private List<string> _foreignEncryptedFiles;
        private List<string> _unknownFiles;

        /// <summary>
        /// The lists are created only here and never replaced, so each getter returns the same list
        /// object for the object's whole lifetime.
        /// </summary>
        public FileFolderCmdParam()
        {
            _encryptedFolders = new List<string>();
            _nonEncryptedFolders = new List<string>();
            _encryptedFiles = new List<string>();
            _nonEncryptedFiles = new List<string>();
            _foreignEncryptedFiles = new List<string>();
            _unknownFiles = new List<string>();
        }

        public TBProxy.TbWorkItemType WorkItemType
        {
            get { return _workItemType; }
            set { _workItemType = value; }
        }

        public string CommandLine
        {
            get { return _commandLine; }
            set { _commandLine = value; }
        }

        public List<string> EncryptedFolders { get { return _encryptedFolders; } }
        public List<string> NonEncryptedFolders { get { return _nonEncryptedFolders; } }
        public List<string> NonEncryptedFiles { get { return _nonEncryptedFiles; } }
        public List<string> ForeignEncryptedFiles { get { return _foreignEncryptedFiles; } }
        public List<string> UnknownFiles { get { return _unknownFiles; } }

        /// <summary>
        /// Lists are never cleared, so a second call on the same command line adds the same paths
        /// again.
        /// </summary>
        public void ParsePathsToLists()
        {
            // For example, -x"{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}"C:\a splits into "-x", the
            // marker, and "C:\a", so index 1 is the marker and index 2 its path.
            string[] strArr = CommandLine.Split('"');

            // Starting at 1 skips the option text before the first quote.
            for (int i = 1; i < strArr.Length; i++)
            {

                string instr = strArr[i] == null ? String.Empty : strArr[i];
                List<string> target;
                switch (instr)
                {
                    case "{5710B31F-DE92-4F8F-861B-B8739DCB0577}":
                        target = _encryptedFolders;
                        break;
                    case "{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}":
                        target = _nonEncryptedFolders;
                        break;
                    case "{B843E47D-2EB7-4FCC-B8E0-84071358A280}":
                        target = _encryptedFiles;
                        break;
                    case "{D9FC0A7D-8B40-47D9-A42E-BB5D47269778}":
                        target = _nonEncryptedFiles;
                        break;
                    case "{0C8771F7-0194-4648-B1DF-A257120BF8C7}":
                        target = _foreignEncryptedFiles;
                        break;
                    case "{0C966D46-2C3C-42C8-BFE6-5A3384EF1A02}":
                        target = _unknownFiles;
                        break;
                    default:
                        // Elements that are not an exact marker match are skipped, with no path
                        // consumed.
                        continue;
                }

                // ++i consumes the path element, so the loop resumes after it. A marker in the
                // last element has no next element, and indexing then throws
                // IndexOutOfRangeException.
                string path = strArr[++i];
                if (path != null)
                {
                    target.Add(path);
                }
            }
        }
    }
}
