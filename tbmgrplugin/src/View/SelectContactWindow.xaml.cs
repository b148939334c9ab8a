/*
 * Builds the contact-selection window and focuses username_TB once InitializeComponent has created
 * it.
 */
using hpUIFramework;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SelectContactWindow.xaml
    /// </summary>
    public partial class SelectContactWindow : StyleWindow
    {
        public SelectContactWindow()
        {
            InitializeComponent();
            this.username_TB.Focus();
        }
    }
}
