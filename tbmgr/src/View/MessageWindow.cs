using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : StyleWindow
    {

        /// <summary>
        /// Unlike the other windows, no owner is set here.
        /// </summary>
        public MessageWindow()
        {
            InitializeComponent();
        }

    }
}
