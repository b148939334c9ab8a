using hpUIFramework;

namespace tcshext.View
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : StyleWindow
    {
        public MessageWindow()
        {
            InitializeComponent();
        }
    }
}
