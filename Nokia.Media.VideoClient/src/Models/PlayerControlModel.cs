using System;
using System.Threading;
using System.Windows;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// Model for the playback control overlay.
    /// </summary>
    public class PlayerControlModel : ModelBase
    {
        /// <summary>
        /// Called when visibility is changed and MediaControl need to refresh its rtisplay
        /// </summary>
        /// <param name="isVisible">New visibility</param>
        public delegate void VisibilityChangedEventHandler(bool isVisible);


        /// <summary>
        /// Used to notify on visibility change on the model
        /// </summary>
        public event VisibilityChangedEventHandler VisibilityChanged;

        public const string ControlVisibilityName = "ControlVisibility";
        public const string ProductionName = "Production";
        public const string ProductionDurationName = "ProductionDuration";
        public const string PlayPauseImageName = "PlayPauseImage";
        public const string ForwardImageName = "ForwardImage";
        public const string RewindImageName = "RewindImage";
        public const string PlayedTimeName = "PlayedTime";

        /// <summary>
        /// Image paths are relative to the application package and are paired as rest and pressed
        /// states of each button.
        /// </summary>
        public const string PlayImageUriString = "/Images/Icons/videoclientplayer-playrest.png";
        public const string PlayTappedImageUriString = "/Images/Icons/videoclientplayer-playpressed.png";
        public const string PauseImageUriString = "/Images/Icons/videoclientplayer-pauserest.png";
        public const string PauseTappedImageUriString = "/Images/Icons/videoclientplayer-pausepressed.png";
        public const string RewindImageUriString = "/Images/Icons/videoclientplayer-rewrest.png";
        public const string RewindTappedImageUriString = "/Images/Icons/videoclientplayer-rewpressed.png";
        public const string ForwardImageUriString = "/Images/Icons/videoclientplayer-ffrest.png";
        public const string ForwardTappedImageUriString = "/Images/Icons/videoclientplayer-ffpressed.png"; 

        private delegate void TimeoutCallback();
        private const string ImageUriFolder = "/Images/Icons/";

        private Uri playImageUri;
        private Uri playImageTappedUri;
        private Uri pauseImageUri;
        private Uri pauseImageTappedUri;
        private Uri forwardImageUri;
        private Uri forwardImageTappedUri;
        private Uri rewindImageUri;
        private Uri rewindImageTappedUri;

        private PlayerSettings playerSettings;
        private DateTime controlHidingTimestamp;
        private bool controlManipulationOngoing;

        private Uri rewindImage;
        public Uri RewindImage
        {
            get
            {
                return rewindImage;
            }
            private set
            {
                rewindImage = value;
                NotifyPropertyChanged(RewindImageName);
            }
        }

        private Uri playPauseImage;
        public Uri PlayPauseImage
        {
            get
            {
                return playPauseImage;
            }
            private set
            {
                playPauseImage = value;
                NotifyPropertyChanged(PlayPauseImageName);
            }
        }

        private Uri forwardImage;
        public Uri ForwardImage
        {
            get
            {
                return forwardImage;
            }
            private set
            {
                forwardImage = value;
                NotifyPropertyChanged(ForwardImageName);
            }
        }

        /// <summary>
        /// Name of the production that is displayed on the control
        /// </summary>
        private string production;
        public string Production
        {
            get
            {
                return production;
            }
            set
            {
                if (value != production)
                {
                    production = value;
                    NotifyPropertyChanged(ProductionName);
                }
            }
        }

        /// <summary>
        /// Duration of the selected production in seconds
        /// </summary>
        private double productionDuration;
        public double ProductionDuration
        {
            get
            {
                return productionDuration;
            }
            set
            {
                if (productionDuration != value)
                {
                    productionDuration = value;
                    NotifyPropertyChanged(ProductionDurationName);
                }
            }
        }

        /// <summary>
        /// Is the player paused
        /// </summary>
        private bool paused;
        public bool PausedState
        {
            get
            {
                return paused;
            }
            set
            {
                // The image is swapped only on a real change; a paused player shows the play icon
                // and a playing one the pause icon.
                if (paused != value)
                {
                    paused = value;
                    if (paused)
                    {
                        PlayPauseImage = playImageUri;
                    }
                    else
                    {
                        PlayPauseImage = pauseImageUri;
                    }
                }
            }
        }

        /// <summary>
        /// Currently played time in seconds
        /// </summary>
        private double playedTime;
        public double PlayedTime
        {
            get
            {
                return playedTime;
            }
            set
            {
                // Raising the change only when the value differs keeps frequent timer updates from
                // re-rendering bound text needlessly.
                if (playedTime != value)
                {
                    playedTime = value;
                    NotifyPropertyChanged(PlayedTimeName);
                }
            }
        }

        /// <summary>
        /// Model constructor, takes the player settings as parameter
        /// </summary>
        /// <param name="product">Initial product displayed on the control</param>
	/// <param name="settings">Player settings for default values</param>
	public PlayerControlModel(PlayerSettings settings, WatchedProductionEntity product)
        {
           // Create image fallback URIs
            playImageUri = new Uri(PlayImageUriString, UriKind.Relative);
            playImageTappedUri = new Uri(PlayTappedImageUriString, UriKind.Relative);
            pauseImageUri = new Uri(PauseImageUriString, UriKind.Relative);
            pauseImageTappedUri = new Uri(PauseTappedImageUriString, UriKind.Relative);
            rewindImageUri = new Uri(RewindImageUriString, UriKind.Relative);
            rewindImageTappedUri = new Uri(RewindTappedImageUriString, UriKind.Relative);
            forwardImageUri = new Uri(ForwardImageUriString, UriKind.Relative);
            forwardImageTappedUri = new Uri(ForwardTappedImageUriString, UriKind.Relative);

            // Init backend state
            RewindImage = rewindImageUri;
            ForwardImage = forwardImageUri; 
            // The control starts in the playing state, so the pause icon is shown first.
            PlayPauseImage = pauseImageUri;
            playerSettings = settings;

	    // Initialize from product if applicable
	    if(product == null)
	    {
		// Fields are set directly, so no change notifications fire before the view is bound.
		production = string.Empty;
		productionDuration = 0;
	    }
	    else
	    {
		production = product.Name;
		// A product without a duration gets zero, which disables slider updates and seeking in the
		// control.
		productionDuration = product.Duration ?? 0;
	    }
        }

        /// <summary>
        /// Model function implements code for handling (hold) tap on the forward button.
        /// </summary>
        public void ForwardTapped(bool isTapped)
        {
            if (isTapped)
            {
                ForwardImage = forwardImageTappedUri;
            }
            else
            {
                ForwardImage = forwardImageUri;
            }
        }

        /// <summary>
        /// Model function implements code for handling (hold) tap on the rewind button.
        /// </summary>
        public void RewindTapped(bool isTapped)
        {
            if (isTapped)
            {
                RewindImage = rewindImageTappedUri;
            }
            else
            {
                RewindImage = rewindImageUri;
            }
        }

        /// <summary>
        /// Model function when pause button is down
        /// </summary>
        public void PlayPauseTapped(bool isTapped)
        {
            if (isTapped)
            {
                // The pressed image matches the icon currently shown, so a press never flips
                // between play and pause icons.
                if (paused)
                {
                    PlayPauseImage = playImageTappedUri;
                }
                else
                {
                    PlayPauseImage = pauseImageTappedUri;
                }
            }
            else
            {
                if (paused)
                {
                    PlayPauseImage = playImageUri;
                }
                else
                {
                    PlayPauseImage = pauseImageUri;
                }
            }
        }

        /// <summary>
        /// Visible indicates that MediaElement control should
        /// be visible on the screen.
        /// </summary>
        private bool controlVisibility;
        public bool ControlVisibility
        {
            get
            {
                return controlVisibility;
            }
            set
            {
                // Listeners hear only real changes, but the hide timeout below is rearmed on every
                // set to true.
                if (controlVisibility != value)
                {
                    controlVisibility = value;

                    if (VisibilityChanged != null)
                    {
                        VisibilityChanged(controlVisibility);
                    }

                    NotifyPropertyChanged(ControlVisibilityName);
                }

                // Each call while visible restarts the countdown; the timestamp lets earlier
                // pending timeouts see that a newer one is running.
                if (controlVisibility)
                {
                    // Recorded before queuing, so the check in HideControls passes once a full
                    // timeout has elapsed since the latest show, and the latest callback hides.
                    this.controlHidingTimestamp = DateTime.Now;
                    // Start control hiding
                    this.InvokeAfterTimeout(playerSettings.PlayerControlsShownTimeout, this.HideControls);
                }
            }
        }

        /// <summary>
        /// Call when starting and ending an manipulation action on the control
        /// </summary>
        public void ControlManipulation(bool started)
        {
            controlManipulationOngoing = started;

            // Start control hiding.
            if (!started)
            {
                // Setting true even when already visible restarts the hide countdown after every
                // touch.
                ControlVisibility = true;
            }
        }

        /// <summary>
        /// Hide controls automatically when needed
        /// </summary>
        private void HideControls()
        {
            // Paused playback or a touch in progress keeps the overlay up; it is hidden only by a
            // later timeout.
            if (!PausedState && !controlManipulationOngoing)
            {
                // Older callbacks from earlier shows find the timestamp too recent and do nothing.
                if (this.controlHidingTimestamp.Add(this.playerSettings.PlayerControlsShownTimeout) < DateTime.Now)
                {
                    ControlVisibility = false;
                }
            }
        }

        private void InvokeAfterTimeout(TimeSpan timeout, TimeoutCallback callback)
        {
            // The wait happens on a pool thread so the UI thread is not blocked; the callback is
            // marshalled back through the dispatcher because it changes bound properties.
            ThreadPool.QueueUserWorkItem(o =>
            {
                Thread.Sleep(timeout);
                Deployment.Current.Dispatcher.BeginInvoke(callback);
            });
        }
    }
}
