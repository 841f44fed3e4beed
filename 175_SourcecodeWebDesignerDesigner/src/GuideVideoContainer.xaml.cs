/*
 * Plays a guide video from a URL inside a small player with play, pause, stop, ten-second skip,
 * seek, volume, mute and full-screen controls. A relative URL is made absolute against the hosting
 * page's scheme and authority before it becomes the player's source. Once the media opens, the
 * seek slider's range is set from the duration and a one-second timer starts copying the playback
 * position into the slider and the time label. Moving the slider seeks the player, except while
 * the timer itself is writing the slider, which the shared _dontRepeat flag marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class GuideVideoContainer : UserControl
    {
        /// <summary>
        /// Created in the constructor but only started once MediaOpened has set the slider ranges.
        /// </summary>
        private DispatcherTimer _positionTracker = null;
        private string _url = null;
        /// <summary>
        /// True only while the timer tick writes the slider, so the slider's ValueChanged handler
        /// can tell its own update from a user drag.
        /// </summary>
        private bool _dontRepeat = false;

        public GuideVideoContainer(string url)
        {
            _url = url;
            InitializeComponent();
            if (!_url.ToLower().StartsWith("http:") && !_url.ToLower().StartsWith("https:"))
            {
                _url = HtmlPage.Document.DocumentUri.AbsoluteUri.Substring(0, HtmlPage.Document.DocumentUri.AbsoluteUri.IndexOf(HtmlPage.Document.DocumentUri.AbsolutePath, HtmlPage.Document.DocumentUri.AbsoluteUri.IndexOf("://") + 3)) + "/" + _url;
            }
            MediaPlayer.MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(MediaPlayer_MediaFailed);
            MediaPlayer.AutoPlay = false;
            MediaPlayer.Source = new Uri(_url, UriKind.Absolute);
            MediaPlayer.MediaOpened += new RoutedEventHandler(MediaPlayer_MediaOpened);
            _positionTracker = new DispatcherTimer();
            _positionTracker.Interval = TimeSpan.FromSeconds(1);
            _positionTracker.Tick += new EventHandler(_positionTracker_Tick);
        }

        private void MediaPlayer_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Page.MainPage.ShowMessage("Unable to load media file.\r\r" + _url + "\"\r" + e.ErrorException.Message + "\r" + e.ErrorException.StackTrace, false, true);
        }

        /// <summary>
        /// Runs each second after the media opens and mirrors the position into the slider and the
        /// label.
        /// </summary>
        private void _positionTracker_Tick(object sender, EventArgs e)
        {
            _dontRepeat = true;
            ProgressIndicator.Value = MediaPlayer.Position.TotalSeconds;
            // Each part is zero-padded to two digits, so 1 h 2 min 5 s reads "01:02:05".
            TimeIndicator.Text = string.Format("{0:00}", MediaPlayer.Position.Hours)+":"+string.Format("{0:00}", MediaPlayer.Position.Minutes)+":"+string.Format("{0:00}", MediaPlayer.Position.Seconds);
            _dontRepeat = false;
        }

        private void MediaPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            ProgressIndicator.Minimum = 0;
            // HasTimeSpan is false when the media has no known length, so the slider is disabled
            // instead of getting a range.
            if (MediaPlayer.NaturalDuration.HasTimeSpan)
            {
                ProgressIndicator.IsEnabled = true;
                ProgressIndicator.Maximum = MediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
            }
            else
            {
                ProgressIndicator.IsEnabled = false;
            }

            VolumeIndicator.Minimum = 0;
            VolumeIndicator.Maximum = 1;
            VolumeIndicator.Value = MediaPlayer.Volume;
            _positionTracker.Start();
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Pause();
            // Setting the slider to 0 while _dontRepeat is false makes
            // ProgressIndicator_ValueChanged seek the player back to the start.
            ProgressIndicator.Value = 0;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Position = MediaPlayer.Position.Subtract(TimeSpan.FromSeconds(10));
            // Clamps the ten-second skip at the start, so a position of 4 s ends at 0 s rather
            // than -6 s.
            if (MediaPlayer.Position < TimeSpan.FromSeconds(0))
            {
                MediaPlayer.Position = TimeSpan.FromSeconds(0);
            }
        }

        private void PlayerButton_Click(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Play();
            PlayButton.Visibility = Visibility.Collapsed;
            PauseButton.Visibility = Visibility.Visible;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Position = MediaPlayer.Position.Add(TimeSpan.FromSeconds(10));
            // Clamps the forward skip at the media's length.
            if (MediaPlayer.Position > MediaPlayer.NaturalDuration.TimeSpan)
            {
                MediaPlayer.Position = MediaPlayer.NaturalDuration.TimeSpan;
            }
        }

        private void ProgressIndicator_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Seeks only for slider changes the timer did not make; otherwise each tick would seek
            // the player to the position it just read.
            if (!_dontRepeat) MediaPlayer.Position = TimeSpan.FromSeconds(ProgressIndicator.Value);
        }

        private void VolumeIndicator_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The volume slider's 0 to 1 range, set in MediaOpened, matches the player's Volume
            // scale.
            MediaPlayer.Volume = VolumeIndicator.Value;
        }

        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {            
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            MediaPlayer.IsMuted = !(MediaPlayer.IsMuted);
        }

        private void PauseButton_Click(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Pause();
            PlayButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Collapsed;
        }
    }
}
