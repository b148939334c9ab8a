/*
 * Styled hpUIFramework window whose constructor only builds the layout declared in its XAML via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : StyleWindow
    {
        #region Constructors and destructors

        public SettingsWindow()
        {
            InitializeComponent();
        }

        #endregion


    }
}
