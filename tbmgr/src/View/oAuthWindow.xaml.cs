/*
 * Hosts a sign-in window for an OAuth contact service, localizing its title and polling the
 * service for a verification code. The constructor loads OAuthWin_Title from a culture-specific
 * resource set, falling back to the default resources, and expands bracketed placeholders from the
 * same set. It then clears the service's authorization code. Each navigation asks the service to
 * pull the code, and closing pulls once more if the code is still empty.
 */
using System.Resources;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.ComponentModel;
using tbmgr.Service;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for oAuthWindow.xaml
    /// </summary>
    public partial class oAuthWindow : Window
    {
        private OAuthContactService _goc;
        public oAuthWindow(OAuthContactService goc)
        {
            if (this != Application.Current.MainWindow)
                this.Owner = Application.Current.MainWindow;
            InitializeComponent();
            // See if there is a localized version
            string AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            ResourceManager rm;
            // If creating or reading the culture set throws, the default Properties.Resources set
            // supplies both the title and the placeholder values.
            try
            {
                rm = new ResourceManager(AssemblyName + ".Resources." + LocalizationService.Instance.theCurrentCulture()
                        + ".Resource", Assembly.GetExecutingAssembly());
                Title = rm.GetString("OAuthWin_Title");
            }
            catch
            {

                rm = new ResourceManager(AssemblyName + ".Properties.Resources", Assembly.GetExecutingAssembly());
                Title = rm.GetString("OAuthWin_Title");
            }

            if (Title.IndexOf("[TB]") >= 0)
            {
                Title = Title.Replace("[TB]", rm.GetString("TB"));
            }
            if (Title.IndexOf("[TBM]") >= 0)
            {
                Title = Title.Replace("[TBM]", rm.GetString("TBM"));
            }
            if (Title.IndexOf("[TBS]") >= 0)
            {
                Title = Title.Replace("[TBS]", rm.GetString("TBS"));
            }
            if (Title.IndexOf("[HPTC]") >= 0)
            {
                Title = Title.Replace("[HPTC]", rm.GetString("HPTC"));
            }

            _goc = goc;
            // Cleared so OnClosing can tell whether a code arrived while the window was open.
            _goc._authorizationcode = "";
        }

        private void CheckCodePage(object sender, NavigationEventArgs e)
        {
            _goc.PullVerifyCode();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (_goc._authorizationcode == "")
                _goc.PullVerifyCode();
        }
    }
}
