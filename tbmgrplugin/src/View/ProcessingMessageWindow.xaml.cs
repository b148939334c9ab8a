/*
 * Shows a processing message in a styled window. Its closing handler is empty, so it leaves
 * e.Cancel untouched and does nothing on close.
 */
using System.Windows;
using hpUIFramework;
using System.ComponentModel;
using System.ServiceProcess;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for ProcessingMessageWindow.xaml
    /// </summary>
    public partial class ProcessingMessageWindow : StyleWindow
    {
        public ProcessingMessageWindow()
        {
            InitializeComponent();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
        }
    }
}
