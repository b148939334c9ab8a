using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for BackupWindow.xaml
    /// </summary>
    public partial class BackupWindow : StyleWindow
    {
        /// <summary>
        /// No owner is set, unlike BackupAuthWindow and RestoreWindow.
        /// </summary>
        public BackupWindow()
        {
            InitializeComponent();
        }
    }
}
