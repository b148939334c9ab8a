/*
 * Sets up the backup password window. It makes the application's main window its owner only when
 * that window exists, is a different window and already has content.
 */
using System.Windows;
using hpUIFramework;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for BackupAuthWindow.xaml
    /// </summary>
    public partial class BackupAuthWindow : StyleWindow
    {
        public BackupAuthWindow()
        {
            if (Application.Current.MainWindow != null && this != Application.Current.MainWindow
                && Application.Current.MainWindow.Content != null)
            {
                this.Owner = Application.Current.MainWindow;
            }
            InitializeComponent();
        }
    }
}
