/*
 * Creates the license window. Before loading its layout, it makes the main window its owner when
 * that window exists, is not this window and has content.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow : StyleWindow
    {
        public LicenseWindow()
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
