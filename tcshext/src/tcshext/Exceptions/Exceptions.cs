/*
 * Defines the helper's exception types. ExceptionBase carries a TBMgrError code next to the
 * message. TBMAppException looks up a localized error title when it is built and keeps the
 * message, so Show can display both in an error message box.
 */
using System;
using System.Text;

namespace tcshext.Exceptions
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
        /// None of the constructors shown here sets this, so it keeps the enum's default until a
        /// caller assigns it.
        /// </summary>
        public TBMgrError ErrorCode { get; set; }
    }

    [Serializable]
    public class TBMAppException : ExceptionBase
    {
        string _caption;
        string _mesg;
        /// <summary>
        /// The text is kept for Show, which displays it under the localized error title.
        /// </summary>
        public TBMAppException(string message) : base()
        {

            // Both resource base names below start with the assembly's simple name, so they only
            // resolve if the embedded resources use the same prefix.
            string dllName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            System.Resources.ResourceManager resMgr;
            try
            {
                // If the culture-specific resource set cannot be built or read, the catch falls
                // back to the neutral Properties.Resources.
                resMgr = new System.Resources.ResourceManager(dllName + ".Resources." + tcshext.Service.LocalizationService.Instance.theCurrentCulture()+".Resource", System.Reflection.Assembly.GetExecutingAssembly());
                _caption = resMgr.GetString("Common_TBMExcWin_Title");

            }
            catch 
            {
                resMgr = new System.Resources.ResourceManager(dllName + ".Properties.Resources", System.Reflection.Assembly.GetExecutingAssembly());
                _caption = resMgr.GetString("Common_TBMExcWin_Title");

            }           

            // A missing title key leaves _caption null, and the placeholder step is skipped. Each
            // tag is filled from the same resource set that supplied the title.
            if (_caption != null) 
            {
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
        /// <summary>
        /// The box has only an OK button and returns after the user closes it.
        /// </summary>
        public void Show()
        {
            System.Windows.MessageBox.Show(_mesg, _caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }

    }
}
