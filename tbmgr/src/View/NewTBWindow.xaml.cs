/*
 * Code-behind for a window styled by hpUIFramework's StyleWindow; its constructor only loads the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for NewTBWindow.xaml
    /// </summary>
    public partial class NewTBWindow : StyleWindow
    {
        #region Constructors and destructors

        public NewTBWindow()
        {
            InitializeComponent();
        }

        #endregion


    }
}
