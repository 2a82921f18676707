/*
 * Drives the page's MediaElement, named Player, and exposes its position, duration and seek
 * ability through the base class's abstract playback members. The constructor places the shared
 * PlayerControl in the layout and subscribes to the player's media events. When media opens, the
 * page restores the saved position and either starts playback or holds it paused, and each state
 * change updates the buffering indicator and the controls' paused look. StopPlayer detaches every
 * handler before stopping. Leaving the page either pauses the player and records its position, or
 * stops it and releases the controls.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Nokia.Media.VideoClient.Common;

namespace Nokia.Media.VideoClient.Pages
{
    public partial class PlayerPage
    {
        public const string PageUri = "/Pages/PlayerPage.xaml";

        public override TimeSpan CurrentPosition
        {
            get { return Player.Position; }
            set { Player.Position = value; }
        }

        public override Duration TotalDuration
        {
            get { return Player.NaturalDuration; }
        }

        public override bool CanSeek
        {
            get { return Player.CanSeek; }
        }

        /// <summary>
        /// Seeks go straight to Player.Position through CurrentPosition, so this always reads true
        /// and ignores writes.
        /// </summary>
        public override bool SeekCompleted
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Always reads -1 and discards any value written.
        /// </summary>
        public override double NextPosition
        {
            get { return -1; }
            set { }
        }

        /// <summary>
        /// Write-only: true calls Play and false calls Pause.
        /// </summary>
        public override bool IsPlaying
        {
            set
            {
                if (value) Player.Play(); else Player.Pause();
            }
        }

        public PlayerPage()
        {
            InitializeComponent();
            // Controls is created by the base constructor, which runs before this one, so it
            // already exists here.
            this.LayoutRoot.Children.Add(this.Controls);
            InitializePage();
        }

        private void InitializePage()
        {
            Player.MediaOpened += MediaOpened;
            Player.MediaFailed += MediaFailed;
            Player.MediaEnded += MediaEnded;
            Player.CurrentStateChanged += PlayerCurrentStateChanged;
        }

        protected override void MediaOpened(object sender, RoutedEventArgs e)
        {
            // The saved position is applied only to seekable media, and a null SecondsPlayed
            // starts from 0; for example, 42.5 resumes at 42.5 seconds.
            if (Player.CanSeek)
                Player.Position = TimeSpan.FromSeconds(ViewModel.PlayingProduction.SecondsPlayed ?? 0);
            // NavigationModeIsBack is set in the base OnNavigatedTo, so returning to this page
            // opens the media paused instead of playing it.
            if (NavigationModeIsBack)
            {
                Player.Pause();
            }
            else
            {
                Player.Play();
            }

            // The media's length in seconds; SetProductionDuration keeps an existing positive
            // production duration.
            SetProductionDuration(Player.NaturalDuration.TimeSpan.TotalSeconds);
            ProviderLogo.Visibility = Visibility.Collapsed;
            BufferingProgress.Margin = new Thickness(0, 0, 0, 8);
            // The tap handler is attached only once media is open, and is removed again in
            // StopPlayer and OnNavigatedFrom.
            Player.ManipulationStarted += ManipulationStartedHandler;
            base.MediaOpened(sender, e);
        }

        protected override void MediaEnded(object sender, RoutedEventArgs e)
        {
            // Handlers are detached and the player is stopped before the base handler navigates
            // back.
            StopPlayer();
            Controls.ControlsVisibility = false;
            base.MediaEnded(sender, e);
        }


        void PlayerCurrentStateChanged(object sender, RoutedEventArgs e)
        {
            Logger.WriteToLogger("PlayerPage PlayerCurrentStateChanged: " + Player.CurrentState);

            // The indicator shows while the state is Buffering, Opening or Closed, and is hidden
            // in every other state.
            if (Player.CurrentState == System.Windows.Media.MediaElementState.Buffering || 
                Player.CurrentState == System.Windows.Media.MediaElementState.Opening ||
                Player.CurrentState == System.Windows.Media.MediaElementState.Closed)
            {
                BufferingProgress.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                BufferingProgress.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Buffering counts as playing for the controls, Paused also shows them, and any other
            // state leaves their paused look unchanged.
            if (Player.CurrentState == System.Windows.Media.MediaElementState.Playing ||
                Player.CurrentState == System.Windows.Media.MediaElementState.Buffering)
            {
                Controls.SetPausedState(false);
            }
            else if (Player.CurrentState == System.Windows.Media.MediaElementState.Paused)
            {
                Controls.SetPausedState(true);
                Controls.ControlsVisibility = true;
            }
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // This is read before StopPlayer because Stop returns the media to its start; the base
            // OnNavigatedFrom later stores it as SecondsPlayed.
            PlayerPositionToSaveToHistory = Player.Position.TotalSeconds;

            StopPlayer();
            base.OnBackKeyPress(e);
        }

        private void StopPlayer()
        {
            Player.ManipulationStarted -= ManipulationStartedHandler;
            Player.CurrentStateChanged -= PlayerCurrentStateChanged;
            Player.MediaFailed -= MediaFailed;
            Player.MediaOpened -= MediaOpened;
            Player.MediaEnded -= MediaEnded;
            Player.Stop();
        }
        
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            BufferingProgress.Visibility = Visibility.Visible;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            Player.ManipulationStarted -= ManipulationStartedHandler;
            // Forward navigation to any page but the main page only pauses, so the player can
            // resume; going back, or to the main page, stops playback and releases the controls.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back && e.Uri.ToString() != "/Pages/MainPage.xaml")
            {
                // The position is taken only in these states; otherwise the earlier value stays.
                if ((Player.CurrentState == System.Windows.Media.MediaElementState.Playing) ||
                    (Player.CurrentState == System.Windows.Media.MediaElementState.Paused) ||
                    (Player.CurrentState == System.Windows.Media.MediaElementState.Buffering))
                {
                    PlayerPositionToSaveToHistory = Player.Position.TotalSeconds;
                }

                Player.Pause();
            }
            else
            {
                Player.Stop();
                this.Controls.ReleaseResources();
            }

            // This runs last so the base sees the position recorded above.
            base.OnNavigatedFrom(e);
        }
    }
}
