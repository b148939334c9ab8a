/*
 * Styled window that takes the application's main window as its owner when it can, and clears both
 * the password box and its error text whenever the password handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for RestoreWindow.xaml
    /// </summary>
    public partial class RestoreWindow : StyleWindow
    {
        #region Constructors and destructors

        public RestoreWindow()
        {
            if (Application.Current.MainWindow != null)
            {
                // Ownership is skipped if this is the main window, since WPF forbids
                // self-ownership, or if the main window has no content yet.
                if ((this != Application.Current.MainWindow) &&
                    (Application.Current.MainWindow.Content != null))
                {
                    Owner = Application.Current.MainWindow;
                }
            }
            InitializeComponent();
        }
        #endregion

        #region Private methods

        private void passwordgotfocus(object sender, RoutedEventArgs e)
        {
            PSW_PB.Password = "";
            ErrorPassword.Text = "";
        }

        #endregion


    }
}
