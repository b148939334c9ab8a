// Stands in for the native half of tbmgcpp: the engine's global functions (Module1), its config
// structures (sysconfig, usrconfig), its work-item record (DBWorkItem) and the exchange states of
// its invitation record (DBInvitation.tState). Handles are small numbers naming EventWaitHandles.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace tbmgcpp
{
    /// <summary>System configuration of the engine: the data folder it was opened on.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct sysconfig
    {
        public long openedOn;
    }

    /// <summary>User configuration of the engine: the user's id in the data folder.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct usrconfig
    {
        public long userId;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DBWorkItem
    {
        public long workItemId;
        public int type;
        /// <summary>UTF-16 text allocated with Marshal.StringToHGlobalUni.</summary>
        public IntPtr content;
    }

    public static class DBInvitation
    {
        public enum tState
        {
            XCHNG_STATE_INVITED = 0,
            XCHNG_STATE_ACCEPTED = 1,
            XCHNG_STATE_VERIFIED = 2,
            XCHNG_STATE_COMPLETED = 3,
        }
    }

    public static unsafe class Module1
    {
        private static readonly Dictionary<long, EventWaitHandle> _handles = new Dictionary<long, EventWaitHandle>();
        private static long _nextHandle = 1;

        /// <summary>Set by DestroyNotificationThread to stop the notification thread.</summary>
        public static void* hTBNotificationStopEvent;

        public static void* CreateEvent(bool manualReset)
        {
            lock (_handles)
            {
                long h = _nextHandle++;
                _handles[h] = new EventWaitHandle(false, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset);
                return (void*)h;
            }
        }

        public static EventWaitHandle GetHandle(void* h)
        {
            lock (_handles)
            {
                EventWaitHandle e;
                return _handles.TryGetValue((long)h, out e) ? e : null;
            }
        }

        public static bool SetEvent(void* h)
        {
            EventWaitHandle e = GetHandle(h);
            return e != null && e.Set();
        }

        public static bool CloseHandle(void* h)
        {
            lock (_handles)
            {
                EventWaitHandle e;
                if (!_handles.TryGetValue((long)h, out e))
                {
                    return false;
                }
                _handles.Remove((long)h);
                e.Close();
                return true;
            }
        }

        public static usrconfig* usr_new(long userId)
        {
            usrconfig* p = (usrconfig*)Marshal.AllocHGlobal(sizeof(usrconfig));
            p->userId = userId;
            return p;
        }

        public static sysconfig* sys_new()
        {
            sysconfig* p = (sysconfig*)Marshal.AllocHGlobal(sizeof(sysconfig));
            p->openedOn = DateTime.UtcNow.Ticks;
            return p;
        }

        public static void usr_destructor(usrconfig* p)
        {
            p->userId = 0;
        }

        public static void sys_destructor(sysconfig* p)
        {
            p->openedOn = 0;
        }

        public static void delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }
    }
}
