/*
 * Styled window that builds its XAML layout and then gives keyboard focus to the username text
 * box, which exists only after InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SelectContactWindow.xaml
    /// </summary>
    public partial class SelectContactWindow : StyleWindow
    {
        #region Constructors and destructors

        public SelectContactWindow()
        {
            InitializeComponent();
            username_TB.Focus();
        }

        #endregion


    }
}
