/*
 * Builds the restore window, owned by the main window when that window exists, differs from this
 * one and has content.
 */
using System.Windows;
using hpUIFramework;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for RestoreWindow.xaml
    /// </summary>
    public partial class RestoreWindow : StyleWindow
    {
        public RestoreWindow()
        {
            if (Application.Current.MainWindow != null && this != Application.Current.MainWindow
                && Application.Current.MainWindow.Content != null)
            {
                this.Owner = Application.Current.MainWindow;
            }
            InitializeComponent();
        }

        /// <summary>
        /// Each time the password box gains focus, both the typed password and the error text are
        /// cleared, so retyping starts from empty.
        /// </summary>
        private void passwordgotfocus(object sender, RoutedEventArgs e)
        {

             this.PSW_PB.Password = "";
             this.ErrorPassword.Text = "";

        }
    }
}
