/*
 * Builds the member-deletion window, owned by the main window when that window exists, differs
 * from this one and has content. It then focuses trustcircle_Name once InitializeComponent has
 * created it.
 */
using hpUIFramework;
using System.Windows;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for DeleteMemberWindow.xaml
    /// </summary>
    public partial class DeleteMemberWindow : StyleWindow
    {
        public DeleteMemberWindow()
        {
            if (Application.Current.MainWindow != null && this != Application.Current.MainWindow
                    && Application.Current.MainWindow.Content != null)
            {
                this.Owner = Application.Current.MainWindow;
            }
            InitializeComponent();
            this.trustcircle_Name.Focus();
        }
    }
}
