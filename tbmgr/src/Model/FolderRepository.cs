/*
 * Copies a uiFolder record into a UI model. The converting constructor takes the folder's
 * identifiers, path, conversion status and three groups of file, folder and size counts, and turns
 * each timestamp from seconds since the Unix epoch into a DateTime. Only ID, FullPath,
 * DirectoryName and ConversionStatus are exposed as properties, each raising OnPropertyChanged
 * when set. The other copied values are held in private fields.
 */
using System;
using tbmgcpp;
using tbmgr.Common;

namespace tbmgr.Model
{
    public class FolderRepository : NotifyBase
    {
        /// <summary>
        /// Leaves every field at its default: null strings, zero counts and DateTime.MinValue
        /// timestamps.
        /// </summary>
        public FolderRepository()
        {
        }

        public FolderRepository(uiFolder folder)
        {
            _folderId = folder.folderId;
            _memberId = folder.memberId;
            _fullPath = folder.fullPath;
            _directoryName = folder.directoryName;
            // The numeric status is cast straight to the enum. A number with no matching member is
            // kept as it is, not rejected.
            _conversionStatus = (FolderConversionStatus)folder.convStatus;
            // Seconds are added to an epoch DateTime of unspecified Kind, so no time-zone
            // conversion takes place. For example, 86400 gives one day past the epoch. A value
            // beyond DateTime's range makes AddSeconds throw ArgumentOutOfRangeException.
            _conversionFinishedOn = new DateTime(1970, 1, 1).AddSeconds(folder.conversionFinishedOn);
            _conversionStatusChangedOn = new DateTime(1970, 1, 1).AddSeconds(folder.conversionStatusChangedOn);
            _totalGatheredOn = new DateTime(1970, 1, 1).AddSeconds(folder.totalGatheredOn);
            _totalFiles = folder.totalFiles;
            _totalFolders = folder.totalFolders;
            _totalSize = folder.totalSize;
            _toBeConvertedGatheredOn = new DateTime(1970, 1, 1).AddSeconds(folder.toBeConvertedGatheredOn);
            _toBeConvertedFiles = folder.toBeConvertedFiles;
            _toBeConvertedFolders = folder.toBeConvertedFolders;
            _toBeConvertedSize = folder.toBeConvertedSize;
            _progressGatheredOn = new DateTime(1970, 1, 1).AddSeconds(folder.progressGatheredOn);
            _progressFiles = folder.progressFiles;
            _progressFolders = folder.progressFolders;
            _progressSize = folder.progressSize;
        }

        /// <summary>
        /// Backed by _folderId, and notifies under the name "ID".
        /// </summary>
        public long ID
        {
            get { return _folderId; }
            set
            {
                _folderId = value;
                this.OnPropertyChanged("ID");
            }
        }

        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                this.OnPropertyChanged("FullPath");
            }
        }

        public string DirectoryName
        {
            get { return _directoryName; }
            set
            {
                _directoryName = value;
                this.OnPropertyChanged("DirectoryName");
            }
        }

        /// <summary>
        /// Setting this raises a change notification but does not touch the conversion timestamps
        /// copied at construction.
        /// </summary>
        public FolderConversionStatus ConversionStatus
        {
            get { return _conversionStatus; }
            set
            {
                _conversionStatus = value;
                this.OnPropertyChanged("ConversionStatus");
            }
        }

        #region private members

        private long _folderId;
        private long _memberId;
        private string _fullPath;
        private string _directoryName;
        private FolderConversionStatus _conversionStatus;
        private DateTime _conversionFinishedOn;
        private DateTime _conversionStatusChangedOn;

        // total detailds collected of this folder
        private DateTime _totalGatheredOn;
        private int _totalFiles;
        private int _totalFolders;
        private Int64 _totalSize;

        // details of files to be convreted
        private DateTime _toBeConvertedGatheredOn;
        private int _toBeConvertedFiles;
        private int _toBeConvertedFolders;
        private Int64 _toBeConvertedSize;

        // details of files in conversion
        private DateTime _progressGatheredOn;
        private int _progressFiles;
        private int _progressFolders;
        private Int64 _progressSize;

        #endregion
    }
}
