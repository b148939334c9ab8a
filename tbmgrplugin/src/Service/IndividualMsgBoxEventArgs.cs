/*
 * Event data with two public fields: a work-item check flag and a work item id.
 */
using System;

namespace tbmgr.Service
{
    #region IndividualMsgBoxEventArgs Class
    public class IndividualMsgBoxEventArgs : EventArgs
    {
        public bool isNeedToCheckWorkItems;
        public long workItemId;
    }
    #endregion
}
