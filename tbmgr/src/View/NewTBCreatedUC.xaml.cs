/*
 * Plays a media clip as soon as the control is built. When the end handler runs, the clip is
 * dimmed and a replay button appears. Replaying restores full opacity, hides the button again and
 * rewinds the clip to its start.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace tbmgr.View
{
    /// <summary>
    /// Interaction logic for NewTBCreatedUC.xaml
    /// </summary>
    public partial class NewTBCreatedUC : UserControl
    {
        #region Constructors and destructors

        public NewTBCreatedUC()
        {
            InitializeComponent();
            myMediaElement.Play();
        }

        #endregion

        #region Private methods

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
