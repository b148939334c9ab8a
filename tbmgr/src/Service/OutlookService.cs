using System;
using System.Threading;
using System.Windows;
using tbmgcpp;
using tbmgr.Common;
using tbmgr.Exceptions;

namespace tbmgr.Service
{
    /// <summary>
    /// Outcome of waiting for the Outlook accounts: isSuccess once the add-in has published them.
    /// </summary>
    public class LaunchOutlookEventArgs : EventArgs
    {
        public bool isSuccess = false;
    }

    /// <summary>
    /// tbmgr's side of the Outlook add-in: waits for the accounts the add-in publishes through the
    /// backend, and reports each mail the add-in sends (its sent-mail named event) as the
    /// sentEmailEvent of the invitation queued last.
    /// </summary>
    public class OutlookService
    {
        private static OutlookService _instance;

        public delegate void LaunchOutlookEventDelegate(object from, LaunchOutlookEventArgs args);
        public event LaunchOutlookEventDelegate launchOutlookEvent;

        // The account wait gives Outlook this long to start and publish its accounts.
        private const int AccountPollIntervalMs = 1000;
        private const int AccountPollCount = 60;

        private volatile bool _cancelGetAccounts;
        private Thread _sentMailListener;
        private EventWaitHandle _sentMailWaitHandle;

        /// <summary>
        /// The work item of the mail queued last for the add-in; CancelOutlooKAddinSendEmail
        /// removes it.
        /// </summary>
        public long SendEmailWorkItemId { get; set; }

        /// <summary>
        /// The invitation of the mail queued last; its sent state is reported when the add-in
        /// signals.
        /// </summary>
        public long invitationId { get; set; }

        private OutlookService()
        {
            StartSentMailListener();
        }

        public static OutlookService Instance
        {
            get
            {
                if (_instance == null) _instance = new OutlookService();
                return _instance;
            }
        }

        /// <summary>
        /// Called once Outlook is chosen for sending: enables the add-in and wakes it, and makes
        /// sure its sent-mail signal is listened to.
        /// </summary>
        public void StartService()
        {
            TBProxy.Instance.EnableOutlookAddin();
            TBProxy.Instance.SignalOutlook();
            StartSentMailListener();
        }

        /// <summary>
        /// Starts Outlook (through the add-in's wake-up) and polls the accounts on a worker thread;
        /// launchOutlookEvent follows on the UI thread unless CancelGetOutlookAccount came first.
        /// </summary>
        public void GetOutlookAccountsAsync(ViewModelBase vm)
        {
            _cancelGetAccounts = false;
            TBProxy.Instance.SignalOutlook();

            Thread worker = new Thread(() =>
            {
                bool found = false;
                for (int i = 0; i < AccountPollCount && !_cancelGetAccounts && !found; i++)
                {
                    uiOutlookAccount[] accounts = null;
                    found = TBProxy.Instance.GetOutlookAccounts(ref accounts) == TBMgrError.TBGUI_SUCCESS;
                    if (!found)
                    {
                        Thread.Sleep(AccountPollIntervalMs);
                    }
                }

                if (_cancelGetAccounts)
                {
                    return;
                }
                LaunchOutlookEventArgs args = new LaunchOutlookEventArgs();
                args.isSuccess = found;
                RaiseOnUIThread(() =>
                {
                    if (launchOutlookEvent != null)
                    {
                        launchOutlookEvent(this, args);
                    }
                });
            });
            worker.IsBackground = true;
            worker.Start();
        }

        public void CancelGetOutlookAccount()
        {
            _cancelGetAccounts = true;
        }

        /// <summary>
        /// Hooked to the main window's Activated while a remote address book dialog is open: keeps
        /// that dialog in front.
        /// </summary>
        public static void ActivatedCommand(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(_remoteAddressBookLabel))
            {
                IntPtr hWnd = WinIdle.FindWindow(null, _remoteAddressBookLabel);
                if (hWnd != IntPtr.Zero)
                {
                    WinIdle.SetForegroundWindow(hWnd);
                }
            }
        }

        private static string _remoteAddressBookLabel;

        /// <summary>
        /// The remote address book is Outlook's own, opened out of process by a helper program
        /// that is not installed here, so the caller falls back to the backend's address book.
        /// </summary>
        public static TBMgrError HasRemoteAddressBook(bool isX86, out string addressBookLabel)
        {
            addressBookLabel = "";
            _remoteAddressBookLabel = addressBookLabel;
            return TBMgrError.TBGUI_OUTLOOK_ADDRESSBOOK_APP_NOT_EXIST;
        }

        public static TBMgrError RemoteCallAddressBook(out uiUserContact[] contacts, bool isX86)
        {
            contacts = null;
            return TBMgrError.TBGUI_OUTLOOK_ADDRESSBOOK_APP_NOT_EXIST;
        }

        /// <summary>
        /// Creates the add-in's sent-mail event (the add-in opens it after each sent item) and
        /// raises sentEmailEvent for each signal.
        /// </summary>
        private void StartSentMailListener()
        {
            if (_sentMailListener != null)
            {
                return;
            }
            if (TBProxy.Instance.CreateNamedEventHandler(ref _sentMailWaitHandle, (uint)enTBMgrEventHandle.EVENT_OUTLOOKADDIN_SENTMAIL) != 0
                || _sentMailWaitHandle == null)
            {
                return;
            }

            _sentMailListener = new Thread(() =>
            {
                while (true)
                {
                    _sentMailWaitHandle.WaitOne();

                    // A mail that carries no invitation (a deletion) has no sent state to read;
                    // the signal itself reports it sent.
                    SentEmailEventArgs args = new SentEmailEventArgs();
                    args.isSuccess = invitationId <= 0 || TBProxy.Instance.HasEmailBeenSent(invitationId);
                    RaiseOnUIThread(() => TBEventService.Instance.sentEmailEventPublisher.SendEvent(args));
                }
            });
            _sentMailListener.IsBackground = true;
            _sentMailListener.Start();
        }

        private static void RaiseOnUIThread(Action action)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
