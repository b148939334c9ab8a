using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for InviteeVerifyWindow.xaml
    /// </summary>
    public partial class InviteeVerifyWindow : StyleWindow
    {
        /// <summary>
        /// No owner is set, unlike BackupAuthWindow and RestoreWindow.
        /// </summary>
        public InviteeVerifyWindow()
        {
            InitializeComponent();
        }
    }
}
