/*
 * Event data with two public fields: a work-item check flag and a work item id.
 */
using System;

namespace tbmgr.Service
{
    #region FolderRefreshEventArgs Class
    public class FolderRefreshEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems;
        public long workItemId;
    }
    #endregion
}
