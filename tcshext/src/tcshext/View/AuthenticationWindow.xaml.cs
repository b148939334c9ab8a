using hpUIFramework;

namespace tcshext.View {
    /// <summary>
    /// Interaction logic for AuthenticationWindow.xaml
    /// </summary>
    public partial class AuthenticationWindow : StyleWindow {
        public AuthenticationWindow() {
            this.InitializeComponent();
        }
    }
}
