/*
 * User control whose code-behind does nothing beyond loading the content declared in its XAML via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for TBDetailsUC.xaml
    /// </summary>
    public partial class TBDetailsUC : UserControl
    {
        #region Constructors and destructors

        public TBDetailsUC()
        {
            InitializeComponent();
        }

        #endregion


    }
}
