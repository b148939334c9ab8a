/*
 * Plays a media clip on construction and manages a password box. The focus handler moves focus to
 * the password box and also resets the clip to full opacity with the replay button hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for SMTPUC.xaml
    /// </summary>
    public partial class SMTPUC : UserControl
    {
        #region Constructors and destructors

        public SMTPUC()
        {
            InitializeComponent();
            myMediaElement.Play();
        }

        #endregion

        #region Private methods

        // Set this usercontrol's nested Password PasswordBox to focus-point
        private void setpwfocus(object sender, RoutedEventArgs e)
        {
            PSW_PB.Focus();
            myMediaElement.Opacity = 1;
            PlayButton.Visibility = Visibility.Collapsed;
            myMediaElement.Position = TimeSpan.Zero;
        }

        /// <summary>
        /// When the clip ends it is dimmed to 0.3 and the replay button appears; either the focus
        /// handler or ReplayClick undoes both.
        /// </summary>
        private void Media_Ended(object sender, RoutedEventArgs e)
        {
            PlayButton.Visibility = Visibility.Visible;
            myMediaElement.Opacity = 0.3;
        }

        private void ReplayClick(object sender, RoutedEventArgs e)
        {
            myMediaElement.Opacity = 1;
            PlayButton.Visibility = Visibility.Collapsed;
            myMediaElement.Position = TimeSpan.Zero;
        }

        #endregion


    }
}
