/*
 * Styled window derived from hpUIFramework's StyleWindow; the constructor only loads its XAML
 * layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for TBDetailsWindow.xaml
    /// </summary>
    public partial class TBDetailsWindow : StyleWindow
    {
        #region Constructors and destructors

        public TBDetailsWindow()
        {
            InitializeComponent();
        }

        #endregion


    }
}
