/*
 * Event data holding a work-item check flag and a work item id.
 */
using System;

namespace tbmgr.Service
{
    #region WinAuthEventArgs Class
    public class WinAuthEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems;
        public long workItemId;
    }
    #endregion
}
