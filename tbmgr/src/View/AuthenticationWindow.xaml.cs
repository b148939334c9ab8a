using hpUIFramework;

namespace tbmgr.View {
    /// <summary>
    /// Interaction logic for AuthenticationWindow.xaml
    /// </summary>
    public partial class AuthenticationWindow : StyleWindow {
        /// <summary>
        /// Loads the window's XAML, which defines no content of its own.
        /// </summary>
        public AuthenticationWindow() {
            this.InitializeComponent();
        }
    }
}
