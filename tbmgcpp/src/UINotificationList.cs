/*
 * Holds queued notification items with a count and a native event pointer exposed through
 * GetEvent. Disposing releases resources through ReleaseResources.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace tbmgcpp
{
    public partial class UINotificationList : IDisposable
    {

        private int m_NotifCnt;
        private unsafe void* m_Evt;

        private Queue<tbNotificationItem> m_NotificationQueue;

        unsafe public void* GetEvent()
        {
            return m_Evt;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Resources are released only when disposing is true.
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
