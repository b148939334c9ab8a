/*
 * Styled window whose constructor loads its XAML layout; its closing handler takes no action.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for ProcessingMessageWindow.xaml
    /// </summary>
    public partial class ProcessingMessageWindow : StyleWindow
    {
        #region Constructors and destructors

        public ProcessingMessageWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Leaves e.Cancel untouched, so a close request goes ahead unless some other handler
        /// cancels it.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
        }

        #endregion
    }
}
