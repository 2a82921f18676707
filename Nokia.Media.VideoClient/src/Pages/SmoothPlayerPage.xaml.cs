/*
 * Plays a smooth-streaming production inside the player page, with the SmoothStreamingMediaElement
 * doing the decoding and this class wiring its events to the page UI and the view model. The
 * constructor subscribes the player events; ManifestReady sets up license acquisition and
 * restricts video tracks, then MediaOpened resumes from the saved seconds and starts or pauses
 * playback. State changes drive the buffering indicator and the controls' paused state, while
 * SeekCompleted chains queued seeks through NextPosition. Leaving the page either pauses and
 * records the position, or stops the player and disposes it through ReleaseResources.
 */
namespace Nokia.Media.VideoClient.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Navigation;
    using System.Windows.Controls;
    using Common.SmoothStreaming;
    using Microsoft.Web.Media.SmoothStreaming;

    /// <summary>
    /// The smooth streaming player page.
    /// </summary>
    public partial class SmoothPlayerPage : VideoPlayerPageBase
    {
        /// <summary>
        /// The URI of the smooth player page.
        /// </summary>
        public const string PageUri = "/Pages/SmoothPlayerPage.xaml";

        /// <summary>
        /// Indicates if the media is playing or pauses.
        /// </summary>
        private bool isPlaying;

        /// <summary>
        /// Indicates if the last single seek command was completed.
        /// </summary>
        private bool seekCompleted;

        /// <summary>
        /// The media position where the player should seek after current seek completes.
        /// </summary>
        private double nextPosition; 

        /// <summary>
        /// Gets or sets the current media position
        /// </summary>
        public override TimeSpan CurrentPosition
        {
            get
            {
                return SmoothStreamingPlayer.Position;
            }

            set
            {
                Common.Logger.WriteToLogger("SmoothPlayerPage Set CurrentPosition " + value);
                // Position is only written once a source is set; with no source the requested
                // value is dropped.
                if (SmoothStreamingPlayer.SmoothStreamingSource != null)
                {
                    SmoothStreamingPlayer.Position = value;
                }
            }
        }

        /// <summary>
        /// Gets the media total duration
        /// </summary>
        public override Duration TotalDuration
        {
            get
            {
                return SmoothStreamingPlayer.NaturalDuration;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the player can seek through the current media.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return SmoothStreamingPlayer.CanSeek;
            }
        }

        /// <summary>
        /// Start/Stop the media for playing.
        /// </summary>
        public override bool IsPlaying
        {
            set
            {
                this.isPlaying = value;
                if (this.isPlaying)
                {
                    // Play and Pause are only issued when a smooth-streaming source is present.
                    if (SmoothStreamingPlayer.SmoothStreamingSource != null)
                    {
                        SmoothStreamingPlayer.Play();
                    }
                    else
                    {
                        this.isPlaying = false;
                    }
                }
                else
                {
                    if (SmoothStreamingPlayer.SmoothStreamingSource != null)
                    {
                        SmoothStreamingPlayer.Pause();
                    }
                    else
                    {
                        this.isPlaying = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the last single seek command was completed.
        /// </summary>
        public override bool SeekCompleted
        {
            get { return seekCompleted; }
            set { seekCompleted = value; }
        }

        /// <summary>
        /// Gets or sets the media position where the player should seek after current seek completes.
        /// </summary>
        public override double NextPosition
        {
            get { return nextPosition; }
            set { nextPosition = value; }
        }

        /// <summary>
        /// Initializes a new instance of the SmoothPlayerPage class.
        /// </summary>
        public SmoothPlayerPage()
        {
            this.InitializeComponent();
            // Controls goes into the layout root before InitializePage runs.
            this.LayoutRoot.Children.Add(Controls);
            this.InitializePage();
        }

        /// <summary>
        /// Page initialization
        /// </summary>
        private void InitializePage()
        {
            // Every handler wired here except ManifestReady's sender check relies on the page
            // being alive; OnBackKeyPress detaches these same six handlers before stopping the
            // player.
            this.SmoothStreamingPlayer.MediaOpened += this.MediaOpened;
            this.SmoothStreamingPlayer.MediaFailed += this.MediaFailed;
            this.SmoothStreamingPlayer.MediaEnded += this.MediaEnded;
            this.SmoothStreamingPlayer.CurrentStateChanged += this.SmoothPlayerCurrentStateChanged;
            this.SmoothStreamingPlayer.ManifestReady += this.SmoothPlayerManifestReady;
            this.SmoothStreamingPlayer.SeekCompleted += this.SmoothPlayerSeekCompleted;

            // A NextPosition of -1 means no seek is queued, and SeekCompleted starts true because
            // no seek is yet in flight.
            NextPosition = -1d;
            SeekCompleted = true; 
        }

        /// <summary>
        /// Chains seeks so that at most one is in flight: a queued NextPosition is started when the
        /// current seek ends. Example: a seek to 30 s is running and NextPosition is set to 45; on
        /// completion Position becomes 45 s, NextPosition returns to -1 and seekCompleted stays
        /// false; the next completion finds -1 and sets seekCompleted to true.
        /// </summary>
        private void SmoothPlayerSeekCompleted(object sender, SeekCompletedEventArgs e) {
            if (NextPosition != -1) {
                Common.Logger.WriteToLogger("SmoothPlayerSeekCompleted next position " + NextPosition);
                SmoothStreamingPlayer.Position = TimeSpan.FromSeconds(NextPosition);
                NextPosition = -1;
                // Another seek was just issued, so the flag stays false until it also completes.
                seekCompleted = false;
                return;
            }
            seekCompleted = true;
        }

        /// <summary>
        /// When the MediaElement gets to open the media.
        /// </summary>
        protected override void MediaOpened(object sender, RoutedEventArgs e)
        {
            // Resuming, playing and pausing are all skipped for media that cannot seek, but the
            // duration and UI steps below still run.
            if (this.SmoothStreamingPlayer.CanSeek)
            {
                // A null SecondsPlayed starts the media from 0 seconds.
                TimeSpan startPosition = TimeSpan.FromSeconds(
                        ViewModel.PlayingProduction.SecondsPlayed ?? 0);
                this.SmoothStreamingPlayer.Position = startPosition;
                // When the player does not take the new position, the same position is applied
                // again on the next playback track change by a one-shot handler.
                if (this.SmoothStreamingPlayer.Position != startPosition)
                {
                    this.SmoothStreamingPlayer.PlaybackTrackChanged +=
                        this.PlaybackTrackChangedAfterMediaOpened;
                }

                // Returning to the page by back navigation leaves the media paused at the resume
                // point instead of playing.
                if (this.NavigationModeIsBack)
                {
                    this.SmoothStreamingPlayer.Pause();
                }
                else
                {
                    this.SmoothStreamingPlayer.Play();
                }
            }
            SetProductionDuration(SmoothStreamingPlayer.NaturalDuration.TimeSpan.TotalSeconds);
            ProviderLogo.Visibility = Visibility.Collapsed;
            // this makes sure the progressbar ends gracefully
            BufferingProgress.Margin = new Thickness(0, 0, 0, 8);

            // Paired with the removal in OnNavigatedFrom, so the handler is attached once per
            // opening of the media.
            this.SmoothStreamingPlayer.ManipulationStarted += this.ManipulationStartedHandler;

            // The base handler runs last, after the position, duration and layout have been set.
            base.MediaOpened(sender, e);
        }

        private void PlaybackTrackChangedAfterMediaOpened(object sender, TrackChangedEventArgs e)
        {
            this.SmoothStreamingPlayer.Position = TimeSpan.FromSeconds(
                ViewModel.PlayingProduction.SecondsPlayed ?? 0);
            // The handler removes itself, so the position is reapplied only on the first track
            // change after opening.
            this.SmoothStreamingPlayer.PlaybackTrackChanged -= this.PlaybackTrackChangedAfterMediaOpened;
        }

        /// <summary>
        /// Shows the buffering screen when the Smooth player is waiting for data.
        /// In addition, it changes the state of the controls, when the player state changes.
        /// </summary>
        private void SmoothPlayerCurrentStateChanged(object sender, RoutedEventArgs e)
        {
            Common.Logger.WriteToLogger(
                "Smooth Streaming Player CurrentStateChanged => " + this.SmoothStreamingPlayer.CurrentState);

            // Buffering, Opening and Closed show the buffering indicator; every other state hides
            // it.
            if (this.SmoothStreamingPlayer.CurrentState ==
                    SmoothStreamingMediaElementState.Buffering ||
                this.SmoothStreamingPlayer.CurrentState == 
                    SmoothStreamingMediaElementState.Opening ||
                this.SmoothStreamingPlayer.CurrentState ==
                    SmoothStreamingMediaElementState.Closed)
            {
                this.BufferingProgress.Visibility = Visibility.Visible;
            }
            else
            {
                this.BufferingProgress.Visibility = Visibility.Collapsed;
            }

            // Playing and Buffering both show the controls as not paused; any state other than
            // these and Paused leaves the controls as they are.
            if (this.SmoothStreamingPlayer.CurrentState ==
                    SmoothStreamingMediaElementState.Playing ||
                this.SmoothStreamingPlayer.CurrentState ==
                    SmoothStreamingMediaElementState.Buffering)
            {
                this.Controls.SetPausedState(false);
            }
            else if (this.SmoothStreamingPlayer.CurrentState ==
                    SmoothStreamingMediaElementState.Paused)
            {
                this.Controls.SetPausedState(true);
                // Pausing also forces the controls to be visible.
                this.Controls.ControlsVisibility = true;
            }
        }

        /// <summary>
        /// Handles the back key events
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The position is read before the player is stopped, so the saved history reflects
            // where the user left off.
            this.PlayerPositionToSaveToHistory = this.SmoothStreamingPlayer.Position.TotalSeconds;
            this.SmoothStreamingPlayer.CurrentStateChanged -= this.SmoothPlayerCurrentStateChanged;
            this.SmoothStreamingPlayer.ManifestReady -= this.SmoothPlayerManifestReady;
            this.SmoothStreamingPlayer.MediaFailed -= this.MediaFailed;
            this.SmoothStreamingPlayer.MediaOpened -= this.MediaOpened;
            this.SmoothStreamingPlayer.MediaEnded -= this.MediaEnded;
            this.SmoothStreamingPlayer.SeekCompleted -= this.SmoothPlayerSeekCompleted;

            // Stop is only called when a source exists.
            if (this.SmoothStreamingPlayer.SmoothStreamingSource != null)
            {
                this.SmoothStreamingPlayer.Stop();
            }

            this.SmoothStreamingPlayer.Visibility = Visibility.Collapsed;
            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Handles the navigated to events
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            Common.Logger.WriteToLogger(
                "SmoothStreaming: NavigatedTo, CurrentState => " + this.SmoothStreamingPlayer.CurrentState);
            base.OnNavigatedTo(e);
            // The buffering indicator shows on arrival and stays until a state change hides it.
            this.BufferingProgress.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles the navigated from events.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            Common.Logger.WriteToLogger("SmoothStreaming: NavigatedFrom CurrentState => " + 
                this.SmoothStreamingPlayer.CurrentState);

            this.SmoothStreamingPlayer.ManipulationStarted -= this.ManipulationStartedHandler;

            // Moving forward to any page other than the main page keeps the player alive, paused,
            // for a later return; going back or to the main page tears it down.
            if (e.NavigationMode != NavigationMode.Back 
                && e.Uri.ToString() != "/Pages/MainPage.xaml")
            {
                // The position is only recorded in states where playback has a meaningful
                // position.
                if (this.SmoothStreamingPlayer.CurrentState == SmoothStreamingMediaElementState.Paused ||
                    this.SmoothStreamingPlayer.CurrentState == 
                        SmoothStreamingMediaElementState.Playing ||
                   this.SmoothStreamingPlayer.CurrentState == 
                        SmoothStreamingMediaElementState.Buffering)
                {
                    this.PlayerPositionToSaveToHistory = 
                        this.SmoothStreamingPlayer.Position.TotalSeconds;
                }
                if (this.SmoothStreamingPlayer.SmoothStreamingSource != null)
                {
                    this.SmoothStreamingPlayer.Pause();
                }
            }
            else
            {
                // Stop is skipped when there is no source or the player is already stopped, and
                // resources are released either way.
                if (
                    this.SmoothStreamingPlayer.SmoothStreamingSource != null &&
                    this.SmoothStreamingPlayer.CurrentState !=
                        SmoothStreamingMediaElementState
                            .Stopped)
                {
                    this.SmoothStreamingPlayer.Stop();
                }
                this.ReleaseResources();
            }

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Fired when the Manifest is ready to be consumed.
        /// </summary>
        private void SmoothPlayerManifestReady(object sender, EventArgs e)
        {
            // The manifest is read from the sender, so a sender of another type aborts playback
            // with an error.
            SmoothStreamingMediaElement smoothStreamingMedia = 
                sender as SmoothStreamingMediaElement;
            if (smoothStreamingMedia == null)
            {
                Common.Logger.WriteToLogger("Smooth player element was null!");
                this.GoBackWithError();
                return;
            }

            // For protected media a manual license acquirer is installed with the negotiated
            // license URL; a missing license sends the user back with an error.
            if (ViewModel.PlayingProduction.ProductionMedia.IsProtected)
            {
                ManualLicenseAcquirer m =
                    new ManualLicenseAcquirer(new RealWebRequest());
                m.LicenseNotFound += this.SmoothPlayerPageLicenseNotFound;
                m.LicenseServerUriOverride = ViewModel.PlayingProduction.NegotiatedLicenseUrl;
                SmoothStreamingPlayer.LicenseAcquirer = m;
            }

            // Each video stream of every segment is limited to the tracks the chooser accepts
            // under its maximum allowed bitrate. Non-video streams are left untouched.
            SmoothStreamingMediaChooser mediaChoice = new SmoothStreamingMediaChooser();
            foreach (var segment in smoothStreamingMedia.ManifestInfo.Segments)
            {
                foreach (var stream in segment.AvailableStreams.Where(
                    x => x.Type == System.Windows.Media.MediaStreamType.Video))
                {    
                        List<TrackInfo> supportedTracks =
                            mediaChoice.ChooseMedia(
                                stream, mediaChoice.MaximumAllowedBitrate());
                        // A video stream with no acceptable track makes the whole video
                        // unplayable, so processing stops at the first such stream and the page
                        // goes back with an error.
                        if (supportedTracks.Count >= 1)
                        {
                            stream.RestrictTracks(supportedTracks);
                        } 
                        else
                        {
                            Common.Logger.WriteToLogger(
                                "At least one segment of this Media does not have supported QualityLevel bands. Cannot play the entire video.");  
                            this.GoBackWithError();
                            return;
                        }
                }
            }
        }

        /// <summary>
        /// Fired if the license acquisition failed.
        /// </summary>
        private void SmoothPlayerPageLicenseNotFound(object sender, EventArgs e)
        {
            this.GoBackWithError();
        }

        /// <summary>
        /// Disposes the media element.
        /// </summary>
        private void ReleaseResources()
        {
            // Controls is released and set to null so a later call skips it.
            if (this.Controls != null)
            {
                this.Controls.ReleaseResources();
                this.Controls = null;
            }

            if (this.SmoothStreamingPlayer != null)
            {
                // The license handler is only detached for protected media, matching where
                // ManifestReady attached it.
                if (ViewModel.PlayingProduction.ProductionMedia.IsProtected)
                {
                    // Unassign events
                    ManualLicenseAcquirer m = 
                        (this.SmoothStreamingPlayer.LicenseAcquirer as ManualLicenseAcquirer);
                    if (m != null)
                    {
                        m.LicenseNotFound -= this.SmoothPlayerPageLicenseNotFound;
                    }
                }
                // Buffers are flushed before Dispose, and the player is set to null so repeated
                // calls do nothing further.
                this.SmoothStreamingPlayer.FlushBuffers(new TimeSpan(0, 0, 0), false, false);
                this.SmoothStreamingPlayer.Dispose();
                this.SmoothStreamingPlayer = null;
            }
        }
    }
}
