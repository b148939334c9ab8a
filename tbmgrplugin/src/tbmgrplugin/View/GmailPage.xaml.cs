using tbmgr;
using tbmgr.ViewModel;

namespace tbmgrplugin.View {
    /// <summary>
    /// The console page of GmailNode: tbmgr's Gmail settings page on a GmailViewModel loaded with
    /// the node's object (the login data, or null).
    /// </summary>
    public partial class GmailPage : System.Windows.Controls.Page {
        public GmailPage(tbmgrMainPlugin plugin, AppHelper appHelper, object obj) {
            InitializeComponent();
            this.DataContext = new GmailViewModel(appHelper, obj);
        }
    }
}
