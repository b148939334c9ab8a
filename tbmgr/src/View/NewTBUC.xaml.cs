using System.Windows;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for NewTBUC.xaml
    /// </summary>
    public partial class NewTBUC : UserControl
    {
        #region Constructors and destructors

        public NewTBUC()
        {
            InitializeComponent();
            
        }

        #endregion

        #region Private methods

        // Set this usercontrol's nested name Textbox to focus-point
        private void setfocustoTB(object sender, RoutedEventArgs e)
        {
            TBname.Focus();
        }

        #endregion


    }
}
