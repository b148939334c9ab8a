// Stands in for the maker's WPF window library (assembly hpUIFramework): the StyleWindow base
// class of the programs' windows. A plain window; only the members the programs call.
using System;
using System.Windows;
using System.Windows.Interop;

namespace hpUIFramework
{
    /// <summary>
    /// Base class of the programs' windows: a plain WPF window that also gives its Win32 handle.
    /// </summary>
    public class StyleWindow : Window
    {
        /// <summary>
        /// The window's Win32 handle; IntPtr.Zero until the window has been shown.
        /// </summary>
        public IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }
    }
}
