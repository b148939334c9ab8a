/*
 * Styled window that loads its XAML layout and then focuses the username text box; the focus call
 * needs InitializeComponent first.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SelectMemberWindow.xaml
    /// </summary>
    public partial class SelectMemberWindow : StyleWindow
    {
        #region Constructors and destructors

        public SelectMemberWindow()
        {
            InitializeComponent();
            username_TB.Focus();
        }

        #endregion


    }
}
