/*
 * User control with no code-behind logic; its constructor just builds the XAML-declared content
 * via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for TBListUC.xaml
    /// </summary>
    public partial class TBListUC : UserControl
    {
        #region Constructors and destructors

        public TBListUC()
        {
            InitializeComponent();
        }

        #endregion


    }
}
