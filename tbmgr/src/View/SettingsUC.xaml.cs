/*
 * User control whose code-behind only loads its XAML-defined content through InitializeComponent;
 * no logic lives here.
 */
using System.Windows;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SettingsUC.xaml
    /// </summary>
    public partial class SettingsUC : UserControl
    {
        #region Constructors and destructors

        public SettingsUC()
        {
            InitializeComponent();
        }

        #endregion


    }
}
