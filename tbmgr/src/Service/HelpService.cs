/*
 * Connects the WPF Help command to a compiled HTML Help file. Constructing the service registers a
 * class-wide Help binding for every FrameworkElement and chooses the help file for the current
 * culture. If that file is absent, it falls back to the English file. When Help is invoked, the
 * nearest element in the visual tree with a positive HelpTopic supplies the context number.
 * ShowHelp then closes any window it opened earlier, opens the new topic through hhctrl.ocx and
 * keeps the returned handle. It also logs success or failure when Init has supplied a usage
 * tracker.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;

namespace tbmgr.Service
{
    public class HelpService
    {
        /// <summary>
        /// Sent to the stored help window to close it before another is opened.
        /// </summary>
        private const Int32 _WM_CLOSE = 0x0010;
        private const Int32 HH_DISPLAY_TOPIC = 0x0000;
        private const Int32 HH_HELP_FINDER = 0x0000;
        private const Int32 HH_DISPLAY_TOC = 0x0001;
        private const Int32 HH_DISPLAY_INDEX = 0x0002;
        private const Int32 HH_DISPLAY_SEARCH = 0x0003;
        private const Int32 HH_SET_WIN_TYPE = 0x0004;
        private const Int32 HH_GET_WIN_TYPE = 0x0005;
        private const Int32 HH_GET_WIN_HANDLE = 0x0006;
        private const Int32 HH_GET_INFO_TYPES = 0x0007;
        private const Int32 HH_SET_INFO_TYPES = 0x0008;
        private const Int32 HH_SYNC = 0x0009;
        private const Int32 HH_ADD_NAV_UI = 0x000A;
        private const Int32 HH_ADD_BUTTON = 0x000B;
        private const Int32 HH_GETBROWSER_APP = 0x000C;
        private const Int32 HH_KEYWORD_LOOKUP = 0x000D;
        private const Int32 HH_DISPLAY_TEXT_POPUP = 0x000E;
        /// <summary>
        /// Opens the topic whose numeric context ID is passed as dwData; this is the only command
        /// ShowHelp issues.
        /// </summary>
        private const Int32 HH_HELP_CONTEXT = 0x000F;
        private const Int32 HH_TP_HELP_CONTEXTMENU = 0x0010;
        private const Int32 HH_TP_HELP_WM_HELP = 0x0011;
        private const Int32 HH_CLOSE_ALL = 0x0012;
        private const Int32 HH_ALINK_LOOKUP = 0x0013;

        /// <summary>
        /// Lazily creates the instance on first access, which is also when the Help command binding
        /// gets registered.
        /// </summary>
        public static HelpService Instance
        {
            get 
            {
                if (instance == null)
                    instance = new HelpService();
                return instance; 
            }
        }

        /// <summary>
        /// Only WNDPROC is read; a positive result is taken to mean the help window handle is still
        /// alive.
        /// </summary>
        internal enum GetWindowLongOffsets : int
        {

            WNDPROC = (-4),
            HINSTANCE = (-6),
            HWNDPARENT = (-8),
            STYLE = (-16),
            EXSTYLE = (-20),
            USERDATA = (-21),
            ID = (-12),

        }


        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        internal static extern Int32 GetWindowLongA(IntPtr hwnd, GetWindowLongOffsets index);

        [DllImport("User32.dll")]
        internal static extern Int32 SendMessageA(Int32 hwnd, Int32 wMsg, Int16 wParam, Int32 lParam);

        /// <summary>
        /// Returns the help window handle, or zero when no window was opened; callers keep it as
        /// Int32.
        /// </summary>
        [DllImport("hhctrl.ocx")]
        internal static extern Int32 HtmlHelpA(Int32 hwndCaller, String pszFile, Int32 uCommand, Int32 dwData);

        /// <summary>
        /// The default value 0 means "no topic", because the lookup accepts only values above zero.
        /// </summary>
        public static readonly DependencyProperty HelpTopicProperty =
                DependencyProperty.RegisterAttached("HelpTopic", typeof(Int32), typeof(HelpService));

        private static HelpService instance;
        protected AppHelper _appHelper;
        private String _filename;
        /// <summary>
        /// Holds the last topic shown successfully; a Filename change reopens it.
        /// </summary>
        private Int32 _topic = 0;
        /// <summary>
        /// Holds the handle of the open help window, or 0 when none is tracked.
        /// </summary>
        private Int32 _helpWindowHandle;

        public HelpService()
        {
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help,
                                    new ExecutedRoutedEventHandler(OnHelpExecuted),
                                    new CanExecuteRoutedEventHandler(OnHelpCanExecute)));
            // For example, if theCurrentCulture() returned "fr", the path becomes
            // StartupPath\Help\fr\HPTCHelp.chm.
            _filename = System.Windows.Forms.Application.StartupPath
                        + "\\Help\\" + LocalizationService.Instance.theCurrentCulture() + "\\HPTCHelp.chm";
            if (!File.Exists(_filename))
                _filename = System.Windows.Forms.Application.StartupPath + "\\Help\\en\\HPTCHelp.chm";
        }

        /// <summary>
        /// Always returns 0; passing null keeps any previously set helper, and without one usage
        /// logging is skipped.
        /// </summary>
        public Int32 Init(AppHelper appHelper)
        {
            Int32 status = 0;
            if (null != appHelper)
            {
                _appHelper = appHelper;
            }
            return status;
        }

        public String Filename
        {
            get { return _filename; }
            set
            {
                // Null, empty or unchanged names are ignored; _filename is never null here because
                // the constructor assigns it.
                if (!String.IsNullOrEmpty(value) && !Filename.Equals(value))
                {
                    _filename = value;
                    // Reopens the same topic in the new file only while the old window still
                    // exists; _topic is left unchanged.
                    if (_helpWindowHandle > 0 && GetWindowLongA(new IntPtr(_helpWindowHandle), GetWindowLongOffsets.WNDPROC) > 0)//The window is still alive
                        ShowHelp(value, _topic);
                }
            }
        }

        private Boolean ShowHelp(String filename, Int32 topic)
        {
            // Closing first ensures that only one help window is tracked at a time.
            if (_helpWindowHandle > 0)
            {
                SendMessageA(_helpWindowHandle, _WM_CLOSE, 0x0000, 0x00000000);
                _helpWindowHandle = 0x00000000;
            }
            // Blocks the calling thread for half a second before opening help; when the call comes
            // through the command, that is the UI thread.
            Thread.Sleep(500);
            _helpWindowHandle = HtmlHelpA(0x00000000, filename, HH_HELP_CONTEXT, topic);

            if (_helpWindowHandle > 0)
            {
                WinIdle.PutWinTopMost(new IntPtr(_helpWindowHandle));
                if (null != _appHelper && null != _appHelper.HPUsageTrackingService)
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_7, _appHelper.HPUsageTrackingService.enD_7_SUCCESS.ToString());
                return true;
            }
            else
            {
                if (null != _appHelper && null != _appHelper.HPUsageTrackingService)
                    _appHelper.HPUsageTrackingService.LogUsage(enDAttrinbuteAppUsageType.D_7, _appHelper.HPUsageTrackingService.enD_7_FAILED.ToString());
                return false;
            }

        }

        /// <summary>
        /// _topic changes only on success, so a later Filename change reopens the last topic that
        /// actually displayed.
        /// </summary>
        public virtual void Show(Int32 topic)
        {
            if (ShowHelp(_filename, topic))
                _topic = topic;
        }

        private void OnHelpCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // For example, a Button with no topic inside a panel with HelpTopic 42 enables Help,
            // and executing it shows topic 42.
            DependencyObject d = GetElementWithHelpTopic(sender as DependencyObject);
            if (null != d) //The target or one of its ancestors has a help topic assigned to it
                e.CanExecute = true;
            else
                e.CanExecute = false;

        }

        /// <summary>
        /// Recursively climbs VisualTreeHelper parents until an element with a positive topic is
        /// found or the root is passed.
        /// </summary>
        private DependencyObject GetElementWithHelpTopic(DependencyObject element)
        {

            if (null != element)
                if (GetHelpTopic(element) > 0)
                    return element;
                else
                    return GetElementWithHelpTopic(VisualTreeHelper.GetParent(element));

            return null;

        }

        public static Int32 GetHelpTopic(DependencyObject obj)
        {
            return (Int32)obj.GetValue(HelpTopicProperty);
        }
        public static void SetHelpTopic(DependencyObject obj, Int32 value)
        {
            obj.SetValue(HelpTopicProperty, value);
        }

        private void OnHelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Uses the same ancestor search as OnHelpCanExecute, so execution shows the topic that
            // enabled the command.
            DependencyObject d = GetElementWithHelpTopic(sender as DependencyObject);
            if (null != d)
                Show(GetHelpTopic(d));
        }
    }



}
