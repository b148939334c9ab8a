/*
 * Styled hpUIFramework window whose constructor just calls InitializeComponent to build the layout
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;


namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for TBListWindow.xaml
    /// </summary>
    public partial class TBListWindow : StyleWindow
    {
        #region Constructors and destructors

        public TBListWindow()
        {
            InitializeComponent();
        }

        #endregion


    }
}
