/*
 * Styled hpUIFramework window whose constructor only calls InitializeComponent to build the layout
 * declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SMTPWindow.xaml
    /// </summary>
    public partial class SMTPWindow : StyleWindow
    {
        #region Constructors and destructors

        public SMTPWindow()
        {
            InitializeComponent();
        }
         
        #endregion


    }
}
