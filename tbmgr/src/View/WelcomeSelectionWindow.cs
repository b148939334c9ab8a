/*
 * Makes the welcome window owned by the main window when that window has content, and otherwise
 * installs it as the application's main window.
 */
using hpUIFramework;
using System.Windows;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for WelcomeSelectionWindow.xaml
    /// </summary>
    public partial class WelcomeSelectionWindow : StyleWindow
    {

        public WelcomeSelectionWindow()
        {
            if (this != Application.Current.MainWindow)
            {
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.Content != null)
                {
                    Owner = Application.Current.MainWindow;
                }
                else
                {
                    // This also runs when no main window exists yet, so the first welcome window
                    // becomes the main window.
                    Application.Current.MainWindow = this;
                }
            }
            
            InitializeComponent();
        }

    }
}
