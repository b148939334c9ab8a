using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Main window. Its DataContext is the current page's view model, set by
    /// AppHelper.UpdateUserControlView on each navigation; the XAML shows that view model's page
    /// (View/Pages.xaml) under the shell bar.
    /// </summary>
    public partial class TCMRWindow : StyleWindow
    {
        public TCMRWindow()
        {
            InitializeComponent();
        }
    }
}
