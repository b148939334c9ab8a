/*
 * Turns a single command-line string into work for the main application. Parse reads the leading
 * switch into a work item type, and ExecuteCommand then launches or raises the main application,
 * or runs the handshake flow for exchange files. Shell switches act during parsing itself: they
 * either add a work item and launch, or remove a folder or file through the shared AppHelper.
 * Exchange files are set up through the proxy, sent to invitation, acceptance or confirmation
 * handling by their extension, and deleted afterwards. Launching starts DPClientConsole or tbmgr,
 * or brings the running one's window forward, and several callers then wait for that process and
 * signal events through AppHelper. Init must run before parsing or launching, because it supplies
 * the AppHelper and the command parameter object both rely on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using tbmgcpp;
using tcshext.Exceptions;
using tcshext.Model;
using System.Runtime.InteropServices;

namespace tcshext.Service
{
    /// <summary>
    /// One shared object reached through Instance. Its fields (work item type, exchange file and
    /// type, current id) stay set between ExecuteCommand calls, and each call overwrites only the
    /// ones on the path it takes.
    /// </summary>
    public class CommandLineServices
    {
        // P/Invoke API messages
        const int SW_HIDE = 0;
        const int SW_SHOWNORMAL = 1;
        const int SW_SHOWMINIMIZED = 2;
        const int SW_SHOWMAXIMIZED = 3;
        const int SW_SHOWNOACTIVATE = 4;
        const int SW_SHOW = 5;
        const int SW_RESTORE = 9;
        const int SW_SHOWDEFAULT = 10;

        // P/Invoke API
        [DllImport( "user32.dll", EntryPoint = "ShowWindow" )]
        static extern Boolean ShowWindow( IntPtr hWnd, int nCmdShow );

        /// <summary>
        /// Called after the show command so the shown window is also asked to take focus; the
        /// Boolean result is not checked.
        /// </summary>
        [DllImport( "user32.dll", EntryPoint = "SetForegroundWindow" )]
        static extern Boolean SetForegroundWindow( IntPtr hWnd );

        /// <summary>
        /// Posts the show command to the thread that owns the window and returns without waiting
        /// for that thread to handle it.
        /// </summary>
        [DllImport( "user32.dll", EntryPoint = "ShowWindowAsync" )]
        static extern Boolean ShowWindowAsync( IntPtr hWnd, int nCmdShow );

        [DllImport( "user32.dll", EntryPoint = "IsIconic" )]
        static extern Boolean IsIconic( IntPtr hWnd );

        /// <summary>
        /// Created on the first read of Instance and kept from then on.
        /// </summary>
        private static CommandLineServices _instance;
        /// <summary>
        /// Set only by Init; every proxy call, message box and event signal in this class goes
        /// through it.
        /// </summary>
        protected AppHelper _appHelper;
        /// <summary>
        /// Cached result of GetDPPath together with _hasValidDPCSPath. A null path means not yet
        /// looked up or not found, so the getters below repeat the lookup on each access while it
        /// stays null.
        /// </summary>
        private string _dpcsPath;
        private string _uiLocPath;
        private bool _hasValidDPCSPath;
        private bool _hasUILocPath;
        /// <summary>
        /// Result of the last Parse. ExecuteCommand branches on it, it is copied into
        /// _fileFolderParam, and AddWorkItem receives it as the type of any new work item.
        /// </summary>
        private TCShellProxy.TbWorkItemType _workItemType;
        private FileFolderCmdParam _fileFolderParam;
        /// <summary>
        /// Second quote-delimited part of an exchange switch; DoHandshakeWorkItems reads this file
        /// and deletes it afterwards.
        /// </summary>
        private string _tbexchangeFile;
        /// <summary>
        /// The switch text itself, for example -tmi, which TBSetupFromFile receives as the exchange
        /// type.
        /// </summary>
        private string _exchangeType;
        /// <summary>
        /// Reset to -1 by Init and filled from AddWorkItem's out value when a shell command queues
        /// a work item.
        /// </summary>
        private long _crtWorkItemId;
        /// <summary>
        /// Cleared at the start of each ExecuteCommand, right after parsing.
        /// </summary>
        public dBWorkItem[] WorkItems;
        public TCShellProxy.TbWorkItemType WorkItemType
        {
            get { return _workItemType; }
        }

        public long CurrentWorkItemId
        {
            get { return _crtWorkItemId; }
        }

        /// <summary>
        /// Looks the path up through the proxy on first access and stores the success flag at the
        /// same time. HasValidDPCSPath shares this cache, so reading either one fills both.
        /// </summary>
        public string DPCSPath
        {
            get
            {
                if(_dpcsPath == null)
                {
                    _hasValidDPCSPath = _appHelper.TCProxy.GetDPPath( ref _dpcsPath );
                }
                return _dpcsPath;
            }
        }

        public bool HasValidDPCSPath
        {
            get
            {
                if(_dpcsPath == null)
                {
                    _hasValidDPCSPath = _appHelper.TCProxy.GetDPPath( ref _dpcsPath );
                }
                return _hasValidDPCSPath;
            }
        }

        /// <summary>
        /// Same lazy pattern as DPCSPath, for the UI location and _hasUILocPath; the two getters
        /// share one cache.
        /// </summary>
        public string UILocPath
        {
            get
            {
                if(_uiLocPath == null)
                {
                    _hasUILocPath = _appHelper.TCProxy.GetOurUglyUILocation( ref _uiLocPath );
                }
                return _uiLocPath;
            }
        }

        public bool HasUILocPath
        {
            get
            {
                if(_uiLocPath == null)
                {
                    _hasUILocPath = _appHelper.TCProxy.GetOurUglyUILocation( ref _uiLocPath );
                }
                return _hasUILocPath;
            }
        }

        public string tbMgr = "tbmgr.exe";

        /// <summary>
        /// Private, so Instance is the only way to get the object. The paths stay null until a
        /// getter or LaunchMainApp fills them.
        /// </summary>
        private CommandLineServices()
        {
            _hasValidDPCSPath = false;
            _dpcsPath = null;
            _hasUILocPath = false;
            _uiLocPath = null;
        }

        public static CommandLineServices Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new CommandLineServices();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Re-init internals for another use.
        /// For now, it's used in CLI mode where the application has the exit object to access tbm if any other instances are activated.
        /// Key to multi-mode, multi-client served, because it's getting called multi times in multi-mode.
        /// </summary>
        /// <param name="appHelper"></param>
        /// <returns></returns>
        public int Init( AppHelper appHelper )
        {
            int ret = 0;
            try
            {
                if(appHelper == null)
                    throw new TBMAppException( _appHelper.LocalizationService.GetString( "GmailViewModel_TBMAppEXC_FatalErr" ) );//"Fatal error!"

                // Each call replaces the parameter object and resets the current id, so nothing
                // set by an earlier command carries into the next parse.
                _appHelper = appHelper;
                _crtWorkItemId = -1;

                _fileFolderParam = new FileFolderCmdParam();
            }
            catch(TBMException ex)
            {
                _appHelper.MesgBox.Show( ex.ErrorMesg );
            }
            catch(TBMAppException e)
            {
                e.Show();
            }

            // Returns 0 on every path, including when an exception was caught and shown.
            return ret;
        }

        /// <summary>
        /// Queues the raw command line as a work item through the proxy first. Only if that
        /// succeeds does it launch or raise the main app with -sh and then signal the command-line
        /// event. Any exception is swallowed, so the caller sees no failure.
        /// </summary>
        private void LaunchAppAndAddShellWorkItems()
        {
            TBMgrError err = TBMgrError.TBGUI_SUCCESS;
            try
            {
                err = _appHelper.TCProxy.AddWorkItem( _workItemType, _fileFolderParam.CommandLine, out _crtWorkItemId );
                if(err == TBMgrError.TBGUI_SUCCESS)
                {
                    LaunchMainApp( "-sh" );
                    _appHelper.SetCommandLineEvent();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Receives the text before the first closing brace, which is why each case string ends
        /// with an open brace. The -spotencfile, -attachtb and -attachetb switches queue a work
        /// item and launch. The -detachtb and -spotdecfile switches call AppHelper's removal
        /// methods with the raw command line and launch nothing. Anything else becomes TBUNKNOWN,
        /// which ExecuteCommand ignores.
        /// </summary>
        private void ProcessShellCommand( string shellCommandParam )
        {
            switch(shellCommandParam)
            {
                case "-spotencfile{D9FC0A7D-8B40-47D9-A42E-BB5D47269778":
                    _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_SPOTENCFILE;
                    LaunchAppAndAddShellWorkItems();//to account for the situations when TbManager has been closed
                    break;
                case "-attachtb{EE0D6366-B7DC-41E5-8C36-C1F858FBF857":
                    _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_ADDFOLDER;
                    LaunchAppAndAddShellWorkItems();//to account for the situations when TbManager has been closed
                    break;
                case "-attachetb{EE0D6366-B7DC-41E5-8C36-C1F858FBF857":
                    _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_ADDFOLDERETB;
                    LaunchAppAndAddShellWorkItems();//to account for the situations when TbManager has been closed
                    break;
                case "-detachtb{5710B31F-DE92-4F8F-861B-B8739DCB0577":  
                    _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_DELFOLDER;
                    _appHelper.RemoveFolderFromTB( _fileFolderParam.CommandLine );
                    break;
                case "-spotdecfile{B843E47D-2EB7-4FCC-B8E0-84071358A280":
                    _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_SPOTDECFILE;
                    _appHelper.RemoveFileFromTB( _fileFolderParam.CommandLine );
                    break;
                default:
                    _workItemType = TCShellProxy.TbWorkItemType.TBUNKNOWN;
                    break;
            }
        }

        /// <summary>
        /// Sets the work item type from the -tmi, -tma or -tmc arguments and, when one is given, the exchange file.
        /// </summary>
        /// <param name="ar"></param>
        private void SetWorkItemAndExchangeFile( string[] ar )
        {
            // A null array leaves the work item type and exchange fields as they were.
            if(ar == null)
                return;
            _exchangeType = ar[0];
            // For -tmi"in.tmi" the quote split gives ["-tmi", "in.tmi", ""], so the type is
            // TBEXCHANGE and the file is in.tmi. A bare -tmi gives a single element and selects
            // TBCMDLINE_NAVTOTBLIST instead, leaving _tbexchangeFile untouched.
            if(ar.Length <= 1)
            {
                _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_NAVTOTBLIST;
            }
            else
            {
                _workItemType = TCShellProxy.TbWorkItemType.TBEXCHANGE;
                _tbexchangeFile = ar[1];
            }
        }

        /// <summary>
        /// Splits the whole argument on double quotes and switches on the text before the first
        /// quote. A switch must therefore be followed directly by a quote or by the end of the
        /// string: for -tmi "x", args[0] is "-tmi " with a trailing space, which no named case
        /// matches. Every call stores the raw string and then the resulting type in
        /// _fileFolderParam. Shell switches fall to the default case and carry out their side
        /// effects here, during parsing. Always returns 0.
        /// </summary>
        private int Parse( string arg )
        {
            int ret = 0;

            _fileFolderParam.CommandLine = arg;
            string[] args = arg.Split( '"' );
            if(args[0] != null)
            {
                switch(args[0])
                {
                    case "-tray":
                        _workItemType = TCShellProxy.TbWorkItemType.TBCMDLINE_JUSTLAUNCH;
                        break;
                    case "-tmi":
                    case "-tma":
                    case "-tmc":
                        SetWorkItemAndExchangeFile( args );
                        break;

                    // Recognized, but mapped to TBUNKNOWN, so ExecuteCommand takes no action for
                    // it.
                    case "-newtbfolder":
                        _workItemType = TCShellProxy.TbWorkItemType.TBUNKNOWN;
                        break;

                    default:
                        // Cuts the switch at its first closing brace, so any text after the brace
                        // does not affect the match.
                        string[] shellcmd = args[0].Split( '}' );
                        ProcessShellCommand( shellcmd[0] );
                        break;
                }
                _fileFolderParam.WorkItemType = _workItemType;
            }

            return ret;
        }

        /// <summary>
        /// Finds the top-level window by its exact title, which depends on the product type, and
        /// returns quietly if no such window exists. Minimized and unrecognized placements are
        /// restored, while normal and maximized windows are shown again in their own state. The
        /// window is then asked to take the foreground.
        /// </summary>
        public void OnlyBringToFront()
        {
            string appName = "";
            if(_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN_HELPER)
                appName = "Northwind Client Security";
            else
                appName = "Northwind Trust Circles";

            IntPtr hWnd = WinIdle.FindWindow( null, appName );

            if(hWnd == IntPtr.Zero)
                return;

            Placement placement = WinIdle.GetWindowsPlacement( appName );
            switch(placement)
            {
                case Placement.WIN_NORMAL:
                    ShowWindowAsync( hWnd, SW_SHOWNORMAL );
                    break;
                case Placement.WIN_MINIMIZED:
                    ShowWindowAsync( hWnd, SW_RESTORE );
                    break;
                case Placement.WIN_MAXIMIZED:
                    ShowWindowAsync( hWnd, SW_SHOWMAXIMIZED );
                    break;
                default:
                    ShowWindowAsync( hWnd, SW_RESTORE );
                    break;
            }
            SetForegroundWindow( hWnd );
        }

        /// <summary>
        /// Handler for the SMTP email event, attached by ConfirmAutomaticallyWithSMTP; when the
        /// event fires it shuts down the WPF application.
        /// </summary>
        private void TBAutoConfirmationDone( object from, EmailBySMTPEventArgs args )
        {
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Auto-confirm alreay made-ready to go with membership
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ConfirmAutomaticallyWithSMTP( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            // Acts only when both inputs are present and the proxy allows a new member for the tb
            // named in exchangeInfo; otherwise it returns success and does nothing.
            if(workItem != null && exchangeInfo != null && _appHelper.TCProxy.CanConfirmNewMembers( exchangeInfo.tb.tbId, 1 ) )
            {
                // The handler is attached before TBConfirm, so the event is not missed if it is
                // raised during that call. The work item is then removed and the handshake event
                // signalled. Exceptions from these calls propagate up to ProcessAcceptance, which
                // catches them.
                _appHelper.TBEventService.emailBySMTPEventPublisher.emailBySMTPEvent += new EmailBySMTPEventPublisher.EmailBySMTPEventDelegate( TBAutoConfirmationDone );
                _appHelper.TCProxy.TBConfirm( workItem, exchangeInfo, null );
                _appHelper.TCProxy.RemoveWorkItem( workItem.workItemId );
                _appHelper.SetHandshakeEvent();
            }
            return ret;
        }

        /// <summary>
        /// Let user confirm manually, not neccessarily SMTP
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ConfirmManuallyNotNecessarilySMTP( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            if(workItem != null && exchangeInfo != null && _appHelper.TCProxy.CanConfirmNewMembers( exchangeInfo.tb.tbId, 1 ))
            {
                // An item without content is skipped. Otherwise the main app is launched with -ex
                // and the content is queued as a new work item of the current type, whose id is
                // not kept. The code then waits for the main app before signalling the handshake
                // event.
                if(workItem.content != null)
                {
                    LaunchMainApp( "-ex" );
                    long newWorkItemId = -1;
                    string content = workItem.content;
                    _appHelper.TCProxy.AddWorkItem( _workItemType, content, out newWorkItemId );
                    IsMainAppUpYet();
                    _appHelper.SetHandshakeEvent();
                }
            }
            return ret;
        }

        /// <summary>
        /// Check SMTP client setting
        ///   if SMTP, check switch
        ///      if switch on, valid SMPT, auto confirm
        ///      if switch off, or switch on with invalid SMTP, prompt user to confirm from tb list 
        ///   if NOT SMTP, prompt user to confirm from tb list 
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ProcessAcceptanceWithSMTPClientSetting( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            // Only the confirmation setting picks the path here; both confirm methods repeat the
            // input checks and the new-member check themselves.
            if(workItem != null && exchangeInfo != null)
            {
                int settingBit = 0;
                _appHelper.TCProxy.GetConfirmationSetting( out settingBit );
                // The raw setting is cast as is. Only ConfirmAutomatically confirms without user action;
                // any other value, including unknown ones, takes the manual path.
                ConfirmationEnum confirmationSetting = (ConfirmationEnum)settingBit;
                switch(confirmationSetting)
                {
                    case ConfirmationEnum.ConfirmAutomatically:
                        // Raised before confirming; the catch blocks in the Process methods lower
                        // it again when a TBMException occurs.
                        _appHelper.IsAutoConfirming = true;
                        ConfirmAutomaticallyWithSMTP( workItem, exchangeInfo );
                        break;
                    default:
                        ConfirmManuallyNotNecessarilySMTP( workItem, exchangeInfo );
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Prompt user to confirm manually 
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ProcessAcceptanceWithNonSMTPClientSetting( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            if(workItem != null && exchangeInfo != null)
            {
                int settingBit = 0;
                _appHelper.TCProxy.GetConfirmationSetting( out settingBit );
                ConfirmationEnum confirmationSetting = (ConfirmationEnum)settingBit;
                // Takes the same steps as ConfirmManuallyNotNecessarilySMTP: launch with -ex,
                // queue the content as a new work item, wait for the main app, then signal the
                // handshake event.
                if(_appHelper.TCProxy.CanConfirmNewMembers( exchangeInfo.tb.tbId, 1 ) && workItem.content != null)
                {
                    LaunchMainApp( "-ex" );
                    long newWorkItemId = -1;
                    string content = workItem.content;
                    _appHelper.TCProxy.AddWorkItem( _workItemType, content, out newWorkItemId );
                    IsMainAppUpYet();
                    _appHelper.SetHandshakeEvent();
                }
            }
            return ret;
        }

        /// <summary>
        /// Process invitation
        /// Launch the main application and set a handshake event so it can come to the foreground
        /// and pop up the requested work item.
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ProcessInvitation( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            try
            {
                // A missing input or an item without content is ignored, and success is returned.
                if(workItem != null && exchangeInfo != null && workItem.content != null)
                {
                    LaunchMainApp( "-ex" );
                    // Pending message boxes are told to close before the wait. The handshake event
                    // follows once IsMainAppUpYet returns.
                    _appHelper.SetCloseMesgBoxEvent();
                    IsMainAppUpYet();
                    _appHelper.SetHandshakeEvent();
                }
            }
            catch(TBMException ex)
            {
                // On a TBMException the work item is removed, the message shown, and the
                // exception's code returned. Any other exception is swallowed, and success is
                // reported.
                _appHelper.IsAutoConfirming = false;
                _appHelper.TCProxy.RemoveWorkItem( workItem.workItemId );
                _appHelper.MesgBox.Show( ex.ErrorMesg );
                ret = ex.ErrorCode;
            }
            catch
            { }
            return ret;
        }

        /// <summary>
        /// Process acceptance: verify the new member can be added to the trust beacon
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ProcessAcceptance( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            try
            {
                if(workItem != null && exchangeInfo != null)
                {
                    TCShellProxy.tbDistributionMethod distMethod = TCShellProxy.tbDistributionMethod.TBDIST_UNKNOWN;
                    _appHelper.TCProxy.GetDistributionSettings( out distMethod );
                    // SMTP distribution goes through the confirmation setting. Any other value
                    // first checks membership: an existing member throws
                    // TBGUI_INVITE_ALREADY_MEMBER, and no prompt happens.
                    if(TCShellProxy.tbDistributionMethod.TBDIST_SMTP == distMethod)
                    {
                        ProcessAcceptanceWithSMTPClientSetting( workItem, exchangeInfo );
                    }
                    else//let user manually confirm
                    {
                        //"user already a member of trust beacon"
                        if(_appHelper.TCProxy.IsAlreadyMember( exchangeInfo.tb.tbId, exchangeInfo.invitee.userId ))
                            throw new TBMException( TBMgrError.TBGUI_INVITE_ALREADY_MEMBER, _appHelper.ProductName );
                        
                        ProcessAcceptanceWithNonSMTPClientSetting( workItem, exchangeInfo );
                    }
                }
            }
            catch(TBMException ex)
            {
                // Every TBMException from the acceptance paths ends here, including the
                // already-member check and exceptions passed up from the confirm helpers.
                // Auto-confirm is cleared, the work item removed, the message shown and its code
                // returned.
                _appHelper.IsAutoConfirming = false;
                _appHelper.TCProxy.RemoveWorkItem( workItem.workItemId );
                _appHelper.MesgBox.Show( ex.ErrorMesg );
                ret = ex.ErrorCode;
            }
            catch
            { }
            return ret;
        }

        /// <summary>
        /// Process confirmation
        /// </summary>
        /// <param name="workItem"></param>
        /// <param name="exchangeInfo"></param>
        /// <returns></returns>
        private TBMgrError ProcessConfirmation( dBWorkItem workItem, uiTBExchangeInfo exchangeInfo )
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            try
            {
                if(workItem != null && exchangeInfo != null)
                {
                    // Completes the confirmation through the proxy and only then removes the work
                    // item and signals the handshake. If completion throws a TBMException, the
                    // catch below still removes the item.
                    _appHelper.TCProxy.TBCompleteConfirmation( workItem, exchangeInfo );
                    _appHelper.TCProxy.RemoveWorkItem( workItem.workItemId );
                    _appHelper.SetHandshakeEvent();
                }
            }
            catch(TBMException ex)
            {
                _appHelper.IsAutoConfirming = false;
                _appHelper.TCProxy.RemoveWorkItem( workItem.workItemId );
                _appHelper.MesgBox.Show( ex.ErrorMesg );
                ret = ex.ErrorCode;
            }
            catch
            { }
            return ret;
        }


        /// <summary>
        /// Sets up the handshake work item from the exchange file and processes it by its extension:
        ///   .tmi invitation, .tma acceptance, .tmc confirmation.
        /// The exchange file is deleted afterwards.
        /// </summary>
        /// <returns></returns>
        private TBMgrError DoHandshakeWorkItems()
        {
            TBMgrError ret = TBMgrError.TBGUI_SUCCESS;
            try
            {
                dBWorkItem workItem = null;
                uiTBExchangeInfo exchangeInfo = null;
                // Reads the exchange file with the switch as its type and yields the work item and
                // exchange info. Nothing is processed unless this succeeds and returns a work
                // item.
                ret = _appHelper.TCProxy.TBSetupFromFile( _tbexchangeFile,
                                                          _exchangeType,
                                                          out workItem,
                                                          out exchangeInfo );
                if(ret == TBMgrError.TBGUI_SUCCESS && workItem != null)
                {
                    // The extension is lowered before comparing, so in.TMA selects acceptance. Any
                    // other extension, or a file with none, leaves ret at the setup result.
                    var ext = Path.GetExtension( _tbexchangeFile );
                    if(ext != null)
                    {
                        ext = ext.ToLower();
                        if(ext != null)
                        {
                            if(ext.Equals( ".tmi" ))
                            {
                                ret = ProcessInvitation( workItem, exchangeInfo );
                            }
                            else if(ext.Equals( ".tma" ))
                            {
                                ret = ProcessAcceptance( workItem, exchangeInfo );
                            }
                            else if(ext.Equals( ".tmc" ))
                            {
                                ret = ProcessConfirmation( workItem, exchangeInfo );
                            }
                        }
                    }
                }
            }
            catch(TBMException ex)
            {
                // A TBMException thrown by setup or extension handling is shown but not turned
                // into the return value; ret keeps whatever it held before the throw.
                _appHelper.MesgBox.Show( ex.ErrorMesg );
            }
            catch
            { }
            finally
            {
                // Runs whether or not processing succeeded, so the exchange file is deleted after
                // every attempt; a failed delete is ignored.
                try
                {
                    if(_tbexchangeFile != null)
                        File.Delete( _tbexchangeFile );
                }
                catch
                { }
            }
            return ret;
        }

        /// <summary>
        /// Parses the argument, then acts on the type. An exchange file runs the handshake flow and
        /// returns its code. A bare exchange switch launches with -ex, waits and signals the
        /// handshake. -tray only launches. Shell switches already acted during Parse and TBUNKNOWN
        /// does nothing, so both return TBGUI_SUCCESS. Only TBMException is caught here; other
        /// exceptions reach the caller.
        /// </summary>
        public TBMgrError ExecuteCommand( string args )
        {
            TBMgrError errorcode = TBMgrError.TBGUI_SUCCESS;
            try
            {
                Parse( args );
                WorkItems = null;
                if(_workItemType == TCShellProxy.TbWorkItemType.TBEXCHANGE)
                {
                    errorcode = DoHandshakeWorkItems();
                }
                else if(_workItemType != TCShellProxy.TbWorkItemType.TBUNKNOWN)
                {
                    if(_workItemType == TCShellProxy.TbWorkItemType.TBCMDLINE_NAVTOTBLIST)
                    {
                        LaunchMainApp( "-ex" );
                        IsMainAppUpYet();
                        _appHelper.SetHandshakeEvent();
                    }
                    else if(_workItemType == TCShellProxy.TbWorkItemType.TBCMDLINE_JUSTLAUNCH)
                    {
                        LaunchMainApp( "" );
                    }
                }
            }
            catch(TBMException ex)
            {
                _appHelper.MesgBox.Show( ex.ErrorMesg );
            }
            return errorcode;
        }

        /// <summary>
        /// Signals the same close-message-box event that ProcessInvitation raises.
        /// </summary>
        public void ClosePendingTBMgrMessageBoxes()
        {
            _appHelper.SetCloseMesgBoxEvent();
        }

        /// <summary>
        /// Either brings an already running main app forward or starts a new one and then blocks
        /// the calling thread for 3 seconds. The process checked and started depends on the product
        /// type. If the executable's location cannot be found, it returns without launching.
        /// </summary>
        public void LaunchMainApp( string extraParam = "" )
        {
            if(_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN_HELPER)
            {
                // For the helper product type a running DPClientConsole is only brought forward,
                // and extraParam is not used anywhere on this branch.
                if(IsDPCSRunning())
                {
                    OnlyBringToFront();
                    return;
                }

                // Fetches the path directly from the proxy when it is not cached, without setting
                // _hasValidDPCSPath; a path that is still null stops the launch.
                if(_dpcsPath == null)
                {
                    _appHelper.TCProxy.GetDPPath( ref _dpcsPath );
                }
                if(_dpcsPath == null)
                    return;
                // This fixed argument is what the console receives on this branch.
                string parameters = "{3170FE75-F29B-4C74-BEF8-286FC254FA05}";
                ProcessStartInfo procinfo = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    FileName = _dpcsPath,
                    Arguments = parameters,
                    WindowStyle = ProcessWindowStyle.Maximized
                };
                Process proc = new Process { StartInfo = procinfo };
                proc.Start();
                System.Threading.Thread.Sleep( 3000 ); //it takes a while for UI to come up again
                return;
            }

            //Bring to front if already running
            if(IsTCStandAloneRunning())
            {
                OnlyBringToFront();
                return;
            }

            //New launch TC standalone
            if(_uiLocPath == null)
            {
                _appHelper.TCProxy.GetOurUglyUILocation( ref _uiLocPath );
            }
            if(_uiLocPath == null)
                return;
            // The location is joined to the file name with plain concatenation, so it must end
            // with a path separator: a location of C:\App\ gives C:\App\tbmgr.exe.
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = _uiLocPath + "tbmgr.exe",
                UseShellExecute = false,
                Arguments = extraParam,
                WindowStyle = ProcessWindowStyle.Maximized
            };
            Process proc1 = new Process { StartInfo = info };
            proc1.Start();
            System.Threading.Thread.Sleep( 3000 ); //it takes a while for UI to come up again
        }

        /// <summary>
        /// Waits for the process that LaunchMainApp would start for the current product type.
        /// </summary>
        public bool IsMainAppUpYet()
        {
            if(_appHelper.TBProductType == AppHelper.ProductType.I_AM_HP_PLUGIN_HELPER)
                return IsDPCSUpYet();
            else
                return IsTCSAUpYet();
        }

        /// <summary>
        /// Returns at once if the console is already running. Otherwise it polls up to five times:
        /// each miss sleeps 3 seconds, and the first hit sleeps 4 more seconds and stops. That is
        /// 15 seconds if the process never appears, or at most 16 (four misses, then a hit).
        /// </summary>
        private bool IsDPCSUpYet()
        {
            bool bDPCSRunning = IsDPCSRunning();
            if(bDPCSRunning)
                return bDPCSRunning;

            // The wait happens only when _hasValidDPCSPath was set true, which only the DPCSPath
            // and HasValidDPCSPath getters do; otherwise the method returns immediately.
            if(_hasValidDPCSPath && _dpcsPath != null)
            {
                for(int i = 0; i < 5; i++)
                {
                    if(!IsDPCSRunning())
                    {
                        System.Threading.Thread.Sleep( 3000 ); //it takes a while for UI to come up again
                        continue;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep( 4000 ); //it takes a while for XML to get ready
                        break;
                    }
                }
            }
            return bDPCSRunning;
        }

        /// <summary>
        /// Same polling as IsDPCSUpYet, for tbmgr, with the same timings.
        /// </summary>
        private bool IsTCSAUpYet()
        {
            bool bTCSARunning = IsTCStandAloneRunning();
            if(bTCSARunning)
                return bTCSARunning;

            // Needs _hasUILocPath to have been set true by the UILocPath or HasUILocPath getters;
            // otherwise no wait happens.
            if(_hasUILocPath && _uiLocPath != null)
            {
                for(int i = 0; i < 5; i++)
                {
                    if(!IsTCStandAloneRunning())
                    {
                        System.Threading.Thread.Sleep( 3000 ); //it takes a while for UI to come up again
                        continue;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep( 4000 ); //it takes a while for XML to get ready
                        break;
                    }
                }
            }
            return bTCSARunning;
        }

        /// <summary>
        /// Looks up processes by image name without the .exe suffix; any matching process on the
        /// local computer counts as running.
        /// </summary>
        public bool IsDPCSRunning()
        {
            bool isRunning = false;
            Process[] processes = Process.GetProcessesByName( "DPClientConsole" );
            if(processes.Length == 0)
            {
                isRunning = false;
            }
            else
            {
                isRunning = true;
            }
            return isRunning;
        }

        public bool IsTCStandAloneRunning()
        {
            bool isRunning = false;
            // Same check for processes named tbmgr.
            Process[] processes = Process.GetProcessesByName( "tbmgr" );
            if(processes.Length == 0)
            {
                isRunning = false;
            }
            else
            {
                isRunning = true;
            }
            return isRunning;
        }
    }
}
