/*
 * Runs a separate thread that blocks on a named auto-reset wait handle and, each time the handle
 * is signaled, queues the given callback on this window's dispatcher. Closing the window stops the
 * loop, clears the stored publisher's resume flag, wakes the thread and closes the handle.
 * OnClosed relies on the publisher stored by the start method.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using HP.SupportFramework.Aspects.Logging;

namespace tbmgr.Service
{
    #region IndividualMsgBoxEventListener Class
    public class IndividualMsgBoxEventListener : Window
    {
        #region private members
        private IndividualMsgBoxEventPublisher _individualMsgBoxEventPublisher;
        private Thread _individualMsgBoxListener;
        #endregion

        #region public methods
        public void StartIndividualMsgBoxListener(Action resumeExecute, ref IndividualMsgBoxEventPublisher evtPublisher)
        {
            // Makes the main window this window's owner, but only while the main window is shown.
            if (Application.Current.MainWindow.IsVisible && Owner != Application.Current.MainWindow) Owner = Application.Current.MainWindow;
            keepListeningForIndividualMsgBoxToClose = true;
            _individualMsgBoxEventPublisher = evtPublisher;
            // The thread is foreground by default, so it keeps the process alive until OnClosed
            // ends its loop.
            _individualMsgBoxListener = new Thread(
                () =>
                {
                    while (keepListeningForIndividualMsgBoxToClose)
                    {
                        try
                        {
                            // Each Set releases one wait. If the handle is closed during the wait,
                            // ObjectDisposedException ends the loop.
                            _individualMsgBoxWaitHandle.WaitOne();
                        }
                        catch (ObjectDisposedException)
                        {
                            break;
                        }
                        // BeginInvoke runs the callback on the UI thread, because this listener
                        // thread cannot touch the window directly.
                        this.Dispatcher.BeginInvoke(resumeExecute);
                    }
                }
            );
            _individualMsgBoxListener.Start();
        }
        #endregion

        #region public Constructors and Overridden methods
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            keepListeningForIndividualMsgBoxToClose = false;
            _individualMsgBoxEventPublisher.isResumeExecution = false;
            // Wakes the waiting thread so it sees the cleared flag. It may still queue
            // resumeExecute once before it exits.
            _individualMsgBoxWaitHandle.Set();
            _individualMsgBoxWaitHandle.Close();
        }

        #endregion

        #region public properties
        public Thread IndividualMsgBoxListener
        {
            get
            {
                return _individualMsgBoxListener;
            }
        }
        #endregion

        #region private members
        public static readonly string TBMgrIndividualMsgBoxAutoResetNamedEvent = "TBMgr_v1_IndividualMsgBoxWaitHandler_D0C0ED25-7B18-43FB-8C92-B68F05439A07";
        /// <summary>
        /// The handle is named, so any code in the same session that opens this name shares and can
        /// signal it.
        /// </summary>
        EventWaitHandle _individualMsgBoxWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TBMgrIndividualMsgBoxAutoResetNamedEvent);
        
        public bool keepListeningForIndividualMsgBoxToClose;


        #endregion

    }
    #endregion
}
