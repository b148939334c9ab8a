/*
 * Defines an exception hierarchy whose base carries a TBMgrError code, a command-line exception
 * type, and an application exception that builds a localized error-box caption when constructed
 * and displays it with its message through Show. The caption lookup tries a culture-specific
 * resource set first and falls back to the default resources if that throws.
 */
using System;
using System.Text;

namespace tbmgr.Exceptions
{
    [Serializable]
    public class ExceptionBase : Exception
    {
        public ExceptionBase():base() { }
        public ExceptionBase(string message) : base(message) { }
        public ExceptionBase(string message, Exception inner) : base(message, inner) { }
        protected ExceptionBase(
        System.Runtime.Serialization.SerializationInfo info,
        System.Runtime.Serialization.StreamingContext context)
        : base(info, context) { }
        /// <summary>
        /// No constructor sets ErrorCode, so callers must assign it after creating the exception.
        /// </summary>
        public TBMgrError ErrorCode { get; set; }
    }

    [Serializable]
    public class CommandLineExceptions : ExceptionBase
    {
      public CommandLineExceptions():base() { }
      public CommandLineExceptions(string message) : base(message) { }
      public CommandLineExceptions(string message, Exception inner) : base(message, inner) { }
    }

    [Serializable]
    public class TBMAppException : ExceptionBase
    {
        string _caption;
        string _mesg;
        /// <summary>
        /// The message is kept in _mesg for Show and is not passed to base, so Exception.Message
        /// keeps the default text.
        /// </summary>
        public TBMAppException(string message) : base()
        {

            string dllName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            System.Resources.ResourceManager resMgr;
            try
            {
                // The base name is the assembly name plus ".Resources.", the current culture, then
                // ".Resource". Any exception here, such as a missing resource set, sends control
                // to the catch.
                resMgr = new System.Resources.ResourceManager(dllName + ".Resources." + tbmgr.Service.LocalizationService.Instance.theCurrentCulture()+".Resource", System.Reflection.Assembly.GetExecutingAssembly());
                _caption = resMgr.GetString("Common_TBMExcWin_Title");

            }
            catch 
            {
                resMgr = new System.Resources.ResourceManager(dllName + ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
                _caption = resMgr.GetString("Common_TBMExcWin_Title");

            }           

            // A null caption skips the placeholder replacement.
            if (_caption != null) 
            {
                // Each of [TB], [TBM] and [TBS] is replaced by the resource string of the same
                // key.
                if (_caption.IndexOf("[TB]") >= 0)
                {
                    _caption = _caption.Replace("[TB]", resMgr.GetString("TB"));
                }
                if (_caption.IndexOf("[TBM]") >= 0)
                {
                    _caption = _caption.Replace("[TBM]", resMgr.GetString("TBM"));
                }
                if (_caption.IndexOf("[TBS]") >= 0)
                {
                    _caption = _caption.Replace("[TBS]", resMgr.GetString("TBS"));
                }
            }
            _mesg = message;
                }
        public void Show()
        {
            // Shows a modal WPF message box with an OK button and an error icon.
            System.Windows.MessageBox.Show(_mesg, _caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

    }
}
