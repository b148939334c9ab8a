/*
 * Event data holding a work-item check flag and a work item id.
 */
using System;

namespace tbmgr.Service
{
    #region HandshakeEventArgs Class
    public class HandshakeEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems;
        public long workItemId;
    }
    #endregion
}
