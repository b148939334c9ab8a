using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Windows;

namespace tbmgr.Service
{
    /// <summary>
    /// Singleton that turns one command-line argument into a work item type and queues file and
    /// folder requests. It also starts or raises the console window and signals other processes
    /// through named events.
    /// </summary>
    public class CommandLineServices
    {
        #region windows dll related const and methods

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        // http://pinvoke.net/default.aspx/user32.SetForegroundWindow
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        // http://pinvoke.net/default.aspx/user32.showwindowasync
        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        // http://pinvoke.net/default.aspx/user32.IsIconic
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;
        #endregion

        private static CommandLineServices _instance;

        protected AppHelper _appHelper;

        // hold this value to make sure only one tbmgr.exe is running, get the existing tbmgr.exe handle with this value
        private static IntPtr _runningProcessHwnd;

        /// <summary>
        /// Set only when another copy is running in this session, the console path is valid and the
        /// assembly name is "tbmgr".
        /// </summary>
        private bool _isSecondInstanceHelper;

        // a string to save IXVEVO Client Security's install path, if it is null, we do not know where the DP to launch
        private string _dpcsPath;

        // different from _dpcsPath, this variable is used to distingulish whether the _dpcsPath is null because wo do not know its value, 
        // or there is no such path actually, if _dpcsPath is null, and _hasValidDPCSPath is true, we know the path is valid,
        // if _dpcsPath is null and _hasValidDPCSPath is false, we know this path is not valid
        // hoping this method is easier for you to understand.
        private bool _hasValidDPCSPath;

        // save the work item type from command line
        private TBProxy.TbWorkItemType _workItemType;

        private FileFolderCmdParam _fileFolderParam;

        private string _tbexchangeFile;

        // the current running work item id in native
        private long _crtWorkItemId;

        // the current running work item in tbmgr
        public tbmgcpp.dBWorkItem[] WorkItems;

        #region events and event publishers/listeners

        // event publisher/listener for tbmgr command line execution
        private CommandLineEventListener _commandLineEventListner;
        private CommandLineEventPublisher _commandLineEventPublisher;

        // event publisher/listener for handshake execution. see its name, it is used for tbmgr to handshake with dp.
        private HandshakeEventListener _handshakeEventListener;
        private HandshakeEventPublisher _handshakeEventPublisher;

        // event publisher/listener for folder refresh, when dp executed encrypt/decrypt, ask tbmgr to refresh current
        // visible folders.
        private FolderRefreshEventListener _folderRefreshEventListener;
        private FolderRefreshEventPublisher _folderRefreshEventPublisher;

        #endregion

        private bool _showWinAuthAlready;

        public TBProxy.TbWorkItemType WorkItemType { get { return _workItemType; } }
        public bool IsSecondInstanceHelper { get { return _isSecondInstanceHelper; } }
        public long CurrentWorkItemId { get { return _crtWorkItemId; } }

        public string DPCSPath
        {
            get
            {
                // A null path doubles as "not looked up yet". GetDPPath fills the path through
                // ref, and its result is cached in _hasValidDPCSPath. If the lookup leaves the
                // path null, it runs again on every read.
                if (_dpcsPath == null)
                {
                    // if _dpcsPath is null, try to get the path through AppHelper
                    _hasValidDPCSPath = _appHelper.TBProxy.GetDPPath(ref _dpcsPath);
                }
                return _dpcsPath;
            }
        }

        // refer to the comment of _hasValidDPCSPath for more details, please don't modify this accessor
        public bool HasValidDPCSPath
        {
            get
            {
                // This is the same lazy lookup as DPCSPath, so either accessor may be read first
                // and both leave the same state.
                if (_dpcsPath == null)
                {
                    _hasValidDPCSPath = _appHelper.TBProxy.GetDPPath(ref _dpcsPath);
                }
                return _hasValidDPCSPath;
            }
        }

        public void Fire()
        {
            // Wakes this process's own command-line listener.
            _commandLineEventListner.CommandLineWaitHandle.Set();
        }

        public string tbMgr = "tbmgr.exe";

        /// <summary>
        /// A named event refers to one kernel object across processes, so calling Set here releases
        /// a waiter in another process. Auto-reset releases a single waiter and then clears itself.
        /// These handles are created with the object, before Init runs.
        /// </summary>
        EventWaitHandle _commandLineWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, CommandLineEventListener.TBMgrCommandLineAutoResetNamedEvent);

        // wait handles for listener
        EventWaitHandle _handshakeWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, HandshakeEventListener.TBMgrHandshakeAutoResetNamedEvent);
        EventWaitHandle _folderRefreshWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, FolderRefreshEventListener.TBMgrFolderRefreshAutoResetNamedEvent);
        EventWaitHandle _individualMsgBoxWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, IndividualMsgBoxEventListener.TBMgrIndividualMsgBoxAutoResetNamedEvent);
        EventWaitHandle _winAuthWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, WinAuthEventListener.TBMgrWinAuthAutoResetNamedEvent);
        /// <summary>
        /// Singleton, hide the constructor so it can't be initialized from the outside
        /// </summary>
        private CommandLineServices()
        {
            _hasValidDPCSPath = false;
            _dpcsPath = null;
            _isSecondInstanceHelper = false;
        }

        /// <summary>
        /// return singleton instance
        /// </summary>
        public static CommandLineServices Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The check and assignment are not synchronized, so the first access must come
                    // from one thread to guarantee a single instance.
                    _instance = new CommandLineServices();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Must run before Parse or the Do...ForDPCS methods, which use _appHelper and
        /// _fileFolderParam. It always returns 0, and failures are shown in a message box rather
        /// than thrown.
        /// </summary>
        public int Init(AppHelper appHelper)
        {
            int ops = 0;

            try
            {
                if (appHelper == null)
                {
                    throw new Exceptions.TBMAppException(_appHelper.LocalizationService.GetString("GmailViewModel_TBMAppEXC_FatalErr"));
                }
                else // appHelper is valid
                {
                    _appHelper = appHelper;
                    // -1 means no work item is current.
                    _crtWorkItemId = -1; // setup will save it in config file
                    _fileFolderParam = new FileFolderCmdParam();

                    // prepare the CommandLineEventListener related stuff: listener/publisher
                    _commandLineEventListner = new CommandLineEventListener();
                    _commandLineEventPublisher = _appHelper.TBEventService.commandLineEventPublisher;
                    // Each listener runs its callback when its named event is signalled. The
                    // callback resumes the matching publisher taken from the event service.
                    Action handleCommandLineEvent = () =>
                    {
                        _commandLineEventPublisher.ResumeCommandLineExecution();
                    };
                    _commandLineEventListner.StartCommandLineListener(handleCommandLineEvent, ref _commandLineEventPublisher);

                    // prepare the _handshakeEventListener related stuff: listener/publisher
                    _handshakeEventListener = new HandshakeEventListener();
                    _handshakeEventPublisher = _appHelper.TBEventService.handShakeEventPublisher;
                    Action handleHandshakeEvent = () =>
                    {
                        _handshakeEventPublisher.ResumeHandshakeExecution();
                    };
                    _handshakeEventListener.StartHandshakeListener(handleHandshakeEvent, ref _handshakeEventPublisher);

                    // prepare the _folderRefreshEventListener related stuff: listener/publisher
                    _folderRefreshEventListener = new FolderRefreshEventListener();
                    _folderRefreshEventPublisher = _appHelper.TBEventService.folderRefreshEventPublisher;
                    Action handleFolderRefreshEvent = () =>
                    {
                        _folderRefreshEventPublisher.ResumeFolderRefreshExecution();
                    };
                    _folderRefreshEventListener.StartFolderRefreshListener(handleFolderRefreshEvent, ref _folderRefreshEventPublisher);
                }
            }
            catch (Exceptions.TBMException ex)
            {
                _appHelper.MesgBox.Show(ex.ErrorMesg);
            }
            catch (Exceptions.TBMAppException ae)
            {
                ae.Show();
            }

            return ops;
        }

        /// <summary>
        /// parse input args, fire different instructions according to input args
        /// </summary>
        /// <param name="arg"></param>
        /// <returns>fire instruction success or not</returns>
        public int Parse(string arg)
        {
            // Always returns 0, so callers cannot tell recognised options from unknown ones.
            int result = 0;

            _fileFolderParam.CommandLine = arg;

            // parse command line
            // The text before the first quote is the option, and the text after it is the path.
            string[] strArr = arg.Split('"');
            if (strArr[0] != null)
            {
                // for new DP specific command lines with parameters in GUID form
                string[] strArr1;
                switch (strArr[0])
                {
                    case "-tmi":
                    case "-tma":
                    case "-tmc":
                        // Split always returns at least one element, so a length of 1 means the
                        // option had no quote and therefore no path.
                        if (strArr.Length <= 1)
                        {
                            _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_NAVTOTBLIST;
                        }
                        else // length > 1 means with path information
                        {
                            _workItemType = TBProxy.TbWorkItemType.TBEXCHANGE;
                            _tbexchangeFile = strArr[1];
                        }

                        break;

                    case "-newtbfolder":
                        _workItemType = TBProxy.TbWorkItemType.TBUNKNOWN;
                        break;
                   
                    default:
                        // Cutting at '}' drops the closing brace, which is why the case labels end
                        // at the GUID. For example, -detachtb{X}"C:\d" gives -detachtb{X.
                        strArr1 = strArr[0].Split('}');
                        switch (strArr1[0])
                        {
                            case "-attachtb{EE0D6366-B7DC-41E5-8C36-C1F858FBF857":
                                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_ADDFOLDER;
                                // Adding a folder and spot-encrypting only start or raise the
                                // console. Removing a folder and decrypting a file queue a work
                                // item first.
                                LaunchDPCS();
                                break;
                            case "-attachetb{EE0D6366-B7DC-41E5-8C36-C1F858FBF857":
                                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_ADDFOLDERETB;
                                LaunchDPCS();
                                break;
                            case "-detachtb{5710B31F-DE92-4F8F-861B-B8739DCB0577":
                                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_DELFOLDER;
                                DoRemoveFolderForDPCS();
                                break;
                           
                            case "-spotencfile{D9FC0A7D-8B40-47D9-A42E-BB5D47269778":
                                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_SPOTENCFILE;
                                LaunchDPCS();
                                break;
                            
                            case "-spotdecfile{B843E47D-2EB7-4FCC-B8E0-84071358A280":
                                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_SPOTDECFILE;
                                DoDecryptFileForDPCS();
                                break;
                            default:
                                _workItemType = TBProxy.TbWorkItemType.TBUNKNOWN;
                                break;
                        }                     
                        break;
                }

                _fileFolderParam.WorkItemType = _workItemType;
               
            }
            return result;
        }

        public void OnlyBringToFront()
        {
            // Reads the cached fields rather than the accessors, so nothing happens until the path
            // has been looked up elsewhere.
            if (_hasValidDPCSPath && _dpcsPath != null && IsDPCSRunning())
            {
                // bring the windows up

                string className = "IXVEVO Client Security";
                IntPtr wHnd = WinIdle.FindWindow(null, className);

                if (wHnd != IntPtr.Zero)
                {
                    Placement wp = WinIdle.GetWindowsPlacement(className);

                    switch (wp)
                    {
                        // Minimized windows are restored and maximized ones stay maximized.
                        // ShowWindowAsync only posts the request, so a hung target cannot block
                        // this call.
                        case Placement.WIN_NORMAL: ShowWindowAsync(wHnd, SW_SHOWNORMAL); break;
                        case Placement.WIN_MINIMIZED: ShowWindowAsync(wHnd, SW_RESTORE); break;
                        case Placement.WIN_MAXIMIZED: ShowWindowAsync(wHnd, SW_SHOWMAXIMIZED); break;
                        default: ShowWindowAsync(wHnd, SW_RESTORE); break;
                    }

                    SetForegroundWindow(wHnd);
                }
            }
        }

        private void TBAutoConfirmationDone(object from, EmailBySMTPEventArgs args)
        {
            App.Current.Shutdown();
        }

        public void ExecuteWinAuthCommand()
        {
            _winAuthWaitHandle.Set();
        }
        
        /// <summary>
        /// Returns at once if the console is already running or its path is unknown. Otherwise it
        /// checks 5 times, 3 s apart. A process seen on a later check gets a further 4 s for its
        /// window, so the worst case is 4 × 3 + 4 = 16 s.
        /// </summary>
        private void IsDPCSUpYet()
        {
            // if dp is already running, return directly
            if (IsDPCSRunning())
            {
                return;
            }

            if (_hasValidDPCSPath && _dpcsPath != null)
            {
                // if the path to dp is valid, try 5 * 3 = 15 seconds
                const int retrytime = 5;
                for (int i = 0; i < retrytime; i++)
                {
                    if (!IsDPCSRunning())
                    {
                        Thread.Sleep(3000);
                    }
                    else // wait 4 seconds until DP is really on the desktop
                    {
                        Thread.Sleep(4000);
                        return;
                    }
                }
            }
        }

        // this is used to bring this app to front desktop if it is minimized, 
        public void BringThisBabyUp()
        {
            // Applies only to the stand-alone product. There is no SetForegroundWindow call here,
            // so only the window's show state changes.
            if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
            {
                // bring the windows up

                string className = "Northwind Trust Circles";
                IntPtr wHnd = WinIdle.FindWindow(null, className);

                if (wHnd != IntPtr.Zero)
                {
                    Placement wp = WinIdle.GetWindowsPlacement(className);

                    switch (wp)
                    {
                        case Placement.WIN_NORMAL: ShowWindowAsync(wHnd, SW_SHOWNORMAL); break;
                        case Placement.WIN_MINIMIZED: ShowWindowAsync(wHnd, SW_RESTORE); break;
                        case Placement.WIN_MAXIMIZED: ShowWindowAsync(wHnd, SW_SHOWMAXIMIZED); break;
                        default: ShowWindowAsync(wHnd, SW_RESTORE); break;
                    }
                }
                else
                {
                    // do nothing
                }
            }   
        }

        private bool TestForSecondInstance()
        {
            bool isSecondInstance = false;

            Process currentProcess = Process.GetCurrentProcess();
            // Looks for the first other process with the same name in the same session, so a copy
            // run by another logged-on user is not counted.
            Process runningProcess = (from process in Process.GetProcesses()
                                      where
                                        process.Id != currentProcess.Id &&
                                        process.SessionId == currentProcess.SessionId &&
                                        process.ProcessName.Equals(
                                          currentProcess.ProcessName, StringComparison.Ordinal)
                                      select process).FirstOrDefault();

            if (runningProcess != null)
            {
                // MainWindowHandle is zero if that copy has no visible main window.
                _runningProcessHwnd = runningProcess.MainWindowHandle;
                isSecondInstance = true;

                if (HasValidDPCSPath && _appHelper.AssemblyName.Equals("tbmgr"))
                {
                    _isSecondInstanceHelper = true;

                    // if user clicks icons for many times, make sure no emoo exts are running either!

                    _individualMsgBoxWaitHandle.Set();
                }
            }

            string TBAppname = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            string TBAppPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Separately from any running copy, this executable is always treated as a second
            // instance when the path is valid and it runs from a folder whose path contains the
            // fixed text checked below.
            if (TBAppname != null && TBAppPath != null && this.HasValidDPCSPath)
            {
                if ((TBAppname.ToLower().Equals("tbmgr")) && (TBAppPath.ToLower().Contains("velvito")))
                {
                    isSecondInstance = true;
                }
            }

            return isSecondInstance;
        }

        public void ClosePendingTBMgrMessageBoxes()
        {
            if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN)
            {
                _individualMsgBoxWaitHandle.Set();
            }   
        }

        public void LaunchDPCS()
        {
            // TcDebug calls have no effect.
            TcDebug.Start(null);

            if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_STAND_ALONE)
            {
                // bring the windows up
                string className = "Northwind Trust Circles";
                IntPtr wHnd = WinIdle.FindWindow(null, className);

                if (wHnd != IntPtr.Zero)
                {
                    Placement wp = WinIdle.GetWindowsPlacement(className);

                    switch (wp)
                    {
                        case Placement.WIN_NORMAL: ShowWindowAsync(wHnd, SW_SHOWNORMAL); break;
                        case Placement.WIN_MINIMIZED: ShowWindowAsync(wHnd, SW_RESTORE); break;
                        case Placement.WIN_MAXIMIZED: ShowWindowAsync(wHnd, SW_SHOWMAXIMIZED); break;
                        default: ShowWindowAsync(wHnd, SW_RESTORE); break;
                    }

                    SetForegroundWindow(wHnd);
                }
                else
                {
                    // window could not be found
                }
            }
            else if (_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN_HELPER)
            {
                // if dp app is not running, laucnh it

                if (!IsDPCSRunning())
                {
                    // Looks the path up only if it is still missing. The result of the lookup is
                    // not stored, so _hasValidDPCSPath keeps its previous value.
                    if (_dpcsPath == null)
                    {
                        // double confirm the path is valid.
                        _appHelper.TBProxy.GetDPPath(ref _dpcsPath);
                    }

                    TcDebug.WriteLine(_dpcsPath);

                    Process process = new Process()
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = _dpcsPath,
                            Arguments = "{3170FE75-F29B-4C74-BEF8-286FC254FA05}",
                            WindowStyle = ProcessWindowStyle.Maximized
                        }
                    };
                    if (_dpcsPath != null)
                    {
                        process.Start();

                        // wait for three seconds to made sure window is there
                        Thread.Sleep(3000);
                    }
                }
                else
                {
                    // bring the windows up
                    string className = "IXVEVO Client Security";
                    IntPtr wHnd = WinIdle.FindWindow(null, className);

                    if (wHnd != IntPtr.Zero)
                    {
                        Placement wp = WinIdle.GetWindowsPlacement(className);

                        switch (wp)
                        {
                            case Placement.WIN_NORMAL: ShowWindowAsync(wHnd, SW_SHOWNORMAL); break;
                            case Placement.WIN_MINIMIZED: ShowWindowAsync(wHnd, SW_RESTORE); break;
                            case Placement.WIN_MAXIMIZED: ShowWindowAsync(wHnd, SW_SHOWMAXIMIZED); break;
                            default: ShowWindowAsync(wHnd, SW_RESTORE); break;
                        }

                        SetForegroundWindow(wHnd);
                    }
                    else
                    {
                        // window could not be found
                    }
                }
            }

            TcDebug.End(null);
        }

        // this is fired when the command line parameter is -detachtb
        private void DoRemoveFolderForDPCS()
        {
            // Reads the cached flag, so the path must already have been read through DPCSPath or
            // HasValidDPCSPath, as TestForSecondInstance does. Otherwise nothing is queued.
            if (_hasValidDPCSPath)
            {
                long crtwid = 0;

                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_DELFOLDER;

                // The whole command line is stored with the item. The id returned in crtwid is
                // discarded, and _crtWorkItemId is left unchanged.
                var mres = TBProxy.Instance.AddWorkItem(_workItemType, _fileFolderParam.CommandLine, out crtwid);

                // A result of 0 means the item was added. If the console is running, it is
                // signalled to pick up the item; otherwise this process handles the request
                // itself.
                if (0 == (int)mres)
                {
                    if (IsDPCSRunning())
                    {
                        _commandLineWaitHandle.Set();
                    }
                    else
                    {
                        _appHelper.RemoveFolderFromTB(_fileFolderParam.CommandLine);
                    }
                }
            }
        }

        private void DoDecryptFileForDPCS()
        {
            if (_hasValidDPCSPath)
            {
                long crtwid = 0;

                _workItemType = TBProxy.TbWorkItemType.TBCMDLINE_SPOTDECFILE;

                var mres = TBProxy.Instance.AddWorkItem(_workItemType, _fileFolderParam.CommandLine, out crtwid);

                if (0 == (int)mres)
                {
                    if (IsDPCSRunning())
                    {
                        _commandLineWaitHandle.Set();
                    }
                    else
                    {
                        _appHelper.RemoveFileFromTB(_fileFolderParam.CommandLine);
                    }
                }
            }
        }

        public bool IsDPCSRunning()
        {
            bool retVal = false;

            //check DP by process name
            Process[] procs = Process.GetProcessesByName("DPClientConsole");
            if (procs.Length == 0)
            {
                retVal = false;
            }
            else
            {
                retVal = true;
            }

            return retVal;
        }

        public void ListenerOwnerUpdate()
        {
        }
    }
}
