/*
 * Carries a shell command line and a work-item type, and sorts the paths in the command line into
 * lists by the marker token that precedes each one. A caller sets CommandLine, calls
 * ParsePathsToLists, then reads the lists. The lists are created once in the constructor and
 * returned by reference, so every caller sees, and can change, the same instances.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Security.AccessControl;
using System.Windows.Media.Effects;
using tcshext.Common;
using System.Windows.Interop;
using System.Windows.Automation;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Drawing.Imaging;
using tcshext.Exceptions;

namespace tcshext.Service
{
    public class  FileFolderCmdParam
    {
        private String _commandLine;
        private TCShellProxy.TbWorkItemType _workItemType;

        /// <summary>
        /// Each list receives the paths tagged by one marker in ParsePathsToLists. The lists start
        /// empty and are only ever appended to.
        /// </summary>
        List<String> _encryptedFolders;
        List<String> _nonEncryptedFolders;

        List<String> _encryptedFiles;
        List<String> _nonEncryptedFiles;
        List<String> _foreignEncryptedFiles;

        List<String> _unknownFiles;



        public FileFolderCmdParam()
        {
            _encryptedFolders = new List<string>();
            _nonEncryptedFolders = new List<string>();

            _encryptedFiles = new List<string>();
            _nonEncryptedFiles = new List<string>();
            _foreignEncryptedFiles = new List<string>();

            _unknownFiles = new List<string>();
        }

        public TCShellProxy.TbWorkItemType  WorkItemType { get { return _workItemType; } set { _workItemType = value; } }
        public String CommandLine { get { return _commandLine; } set { _commandLine = value; } }

        public List<String> EncryptedFolders { get { return _encryptedFolders; } }
        public List<String> NonEncryptedFolders { get { return _nonEncryptedFolders; } }

        public List<String> NonEncryptedFiles { get { return _nonEncryptedFiles; } }
        public List<String> ForeignEncryptedFiles { get { return _foreignEncryptedFiles; } }

        public List<String> UnknownFiles { get { return _unknownFiles; } }

        /// <summary>
        /// CommandLine must be non-null before this call. Entries are appended, not replaced, so
        /// calling this twice adds a duplicate of every path.
        /// </summary>
        public void ParsePathsToLists()
        {
            String commandLine = _commandLine;
            // Splitting on the double quote separates the text between quote characters, so
            // markers and paths come out as separate elements. Example: x"M"C:\dir" splits into x,
            // M, C:\dir and an empty string.
            String[] items = commandLine.Split('"');
            // Starting at 1 skips the text before the first quote. Elements that match no marker
            // are passed over.
            for (int i = 1; i < items.Length; i++)
            {
                switch(items[i])
                {
                    case "{5710B31F-DE92-4F8F-861B-B8739DCB0577}":
                        // The element right after a marker is taken as its path, and ++i consumes
                        // it, so the loop's own increment then moves past the path. In the example
                        // above, with M as a marker, i goes from 1 to 2 to add C:\dir, then to 3.
                        if ((items[++i]) != null)
                        {
                            _encryptedFolders.Add(items[i]);
                        }
                        break;

                    case "{EE0D6366-B7DC-41E5-8C36-C1F858FBF857}":
                        if ((items[++i]) != null)
                        {
                            _nonEncryptedFolders.Add(items[i]);
                        }
                        break;

                    case "{B843E47D-2EB7-4FCC-B8E0-84071358A280}":
                        if ((items[++i]) != null)
                        {
                            _encryptedFiles.Add(items[i]);
                        }
                        break;

                    case "{D9FC0A7D-8B40-47D9-A42E-BB5D47269778}":
                        if ((items[++i]) != null)
                        {
                            _nonEncryptedFiles.Add(items[i]);
                        }
                        break;

                    case "{0C8771F7-0194-4648-B1DF-A257120BF8C7}":
                        if ((items[++i]) != null)
                        {
                            _foreignEncryptedFiles.Add(items[i]);
                        }
                        break;
                    case "{0C966D46-2C3C-42C8-BFE6-5A3384EF1A02}":
                        if ((items[++i]) != null)
                        {
                            _unknownFiles.Add(items[i]);
                        }
                        break;
                }
            }
        }//method
    }//class
}
