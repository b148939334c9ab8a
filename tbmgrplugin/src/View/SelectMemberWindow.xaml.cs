using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SelectMemberWindow.xaml
    /// </summary>
    public partial class SelectMemberWindow : StyleWindow
    {
		public SelectMemberWindow()
        {
            InitializeComponent();
            // Focus is set after InitializeComponent, because username_TB exists only from then
            // on.
            this.username_TB.Focus();
        }
    }
}
