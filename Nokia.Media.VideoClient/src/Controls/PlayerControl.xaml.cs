using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Models;

namespace Nokia.Media.VideoClient.Controls
{
    public partial class PlayerControl
    {
        /// <summary>
        /// Set paused state in the control
        /// </summary>
        /// <param name="pausedState"></param>
        public void SetPausedState(bool pausedState)
        {
            // While a hold or slider drag has paused playback, external paused-state reports are
            // ignored so the overlay keeps showing the state the user had before seeking.
            if (!playbackPausedWhileSeeking)
            {
                Model.PausedState = pausedState;
            }
        }

        /// <summary>
        /// Visibility of the playback control overlay.
        /// </summary>
        public bool ControlsVisibility
        {
            get { return Model.ControlVisibility; }
            set
            {
                Model.ControlVisibility = value;
            }
        }

        /// <summary>
        /// Name of the current production.
        /// </summary>
        public string Production
        {
            get { return Model.Production; }
            set
            {
                Model.Production = value;
            }
        }

        /// <summary>
        /// Duration of the current production.
        /// </summary>
        public double ProductionDuration
        {
            get { return Model.ProductionDuration; }
            set
            {
                Model.ProductionDuration = value;
            }
        }

        /// <summary>
        /// Gets the model the view is bound to
        /// </summary>
        protected PlayerControlModel Model { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="product">Production being displayed</param>
        /// <param name="playbackTarget">Playback target to control</param>
        public PlayerControl(WatchedProductionEntity product, IPlaybackTarget playbackTarget)
        {
            InitializeComponent();
            // Settings must be read before the timers and model are built, since both use the
            // update interval and timeouts from them.
            settings = App.Settings.PlayerSettings;

            // The control cannot work without a target; every timer tick and gesture reads from
            // it.
            if (playbackTarget == null)
            {
                throw new ArgumentNullException("PlayerControl playbackTarget is null");
            }
            this.playbackTarget = playbackTarget;

            Model = new PlayerControlModel(settings, product);
            // Subscribed before DataContext is set so the first visibility change already drives
            // the visual state.
            Model.VisibilityChanged += OnControlsVisibilityChanged;
            DataContext = Model;
 
            PlayerSlider.MouseEnter += PlayerSliderMouseEnter; 
            PlayerSlider.MouseLeave += PlayerSliderMouseLeave;
            PlayerSlider.MouseMove += PlayerSliderMouseMove;
  
            Rewind.Hold += RewindHold;         
            Rewind.Tap += RewindTap;            

            Forward.Hold += ForwardHold;       
            Forward.Tap += ForwardTap;              

            // This timer runs from construction and keeps the slider following playback; it is
            // stopped only while the user seeks and in ReleaseResources.
            sliderValueRequestTimer = new DispatcherTimer();
            sliderValueRequestTimer.Interval = new TimeSpan(0, 0, 0, 0, settings.PlayerControlUpdateIntervalInMilliseconds);
            sliderValueRequestTimer.Tick += SliderValueRequestTimerTick;
            sliderValueRequestTimer.Start();

            // Not started here; it runs only between a hold gesture and the end of that
            // manipulation.
            seekPositionUpdateTimer = new DispatcherTimer();
            seekPositionUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, settings.PlayerControlUpdateIntervalInMilliseconds);
            seekPositionUpdateTimer.Tick += SeekPositionUpdateTimerTick;

            ManipulationStarted += PlayerControlManipulationStarted;
            ManipulationCompleted += PlayerControlManipulationCompleted;
        }

        /// <summary>
        /// Sync control slider from the current player position.
        /// </summary>
        private void SliderValueRequestTimerTick(object sender, EventArgs e)
        {
            // Skipped while a seek is pending so the slider does not jump back to the old
            // position, and when duration is zero to avoid dividing by it.
            if (Model.ProductionDuration != 0 && playbackTarget.SeekCompleted)
            {
                Model.PlayedTime = playbackTarget.CurrentPosition.TotalSeconds;
                PlayerSlider.Value = Model.PlayedTime / Model.ProductionDuration;
            }
        }

        /// <summary>
        /// Called while holding rewind or forward button. OnTick updates control slider position.
        /// </summary>
        private void SeekPositionUpdateTimerTick(object sender, EventArgs e)
        {
            // Counted even when seeking is not possible, because the release handler multiplies
            // the per-tick step by this count to apply the whole seek at once.
            timerTicks++;

            if (playbackTarget.CanSeek && Model.ProductionDuration != 0)
            {
                // Only the displayed time moves here; the player itself is repositioned once on
                // release. With HoldIncrement 5 and three ticks, the slider shows 15 seconds
                // ahead.
                int increment = seekForward ? settings.HoldIncrement : -settings.HoldDecrement;
                Model.PlayedTime += increment;

                // Clamp to the production range so the slider value stays within 0..1.
                if (Model.PlayedTime < 0)
                {
                    Model.PlayedTime = 0;
                }
                else if (Model.PlayedTime > Model.ProductionDuration)
                {
                    Model.PlayedTime = Model.ProductionDuration;
                }

                PlayerSlider.Value = Model.PlayedTime / Model.ProductionDuration;
            }
        }

        /// <summary>
        /// OnControlsVisibilityChanged handler is callled when mediacontrol visibility has changed.
        /// </summary>
        protected void OnControlsVisibilityChanged(bool isVisible)
        {
            if (isVisible)
            {
                VisualStateManager.GoToState(this, "ShowControl", true);
            }
            else
            {
                VisualStateManager.GoToState(this, "HideControl", true);
            }
        }

       /// <summary>
        /// OnPlayPauseStatusChanged updates mediaElement status: play or pause.
       /// </summary>
        private void OnPlayPauseStatusChanged(bool play)
        {
            playbackTarget.IsPlaying = play;
        }

        /// <summary>
        /// Update the execution position to the absolute time, but if seek is
        /// already ongoing, store the position as next position and try again
        /// after the previous seek has completed.
        /// </summary>
        /// <param name="position">Position in seconds.</param>
        /// <returns>True if update started, false otherwise.</returns>
        private bool UpdatePositionAbsolute(double position)
        {
            if (playbackTarget.CanSeek)
            {
                TimeSpan newPosition = TimeSpan.FromSeconds(position);
                // A seek can only start when the previous one finished; otherwise the position is
                // queued in NextPosition for the target to apply later.
                if (playbackTarget.SeekCompleted)
                {
                    playbackTarget.CurrentPosition = newPosition;

                    // Actually accept the new position to prevent glitches.
                    Model.PlayedTime = playbackTarget.CurrentPosition.TotalSeconds;
                    // -1 marks that no queued position is waiting.
                    playbackTarget.NextPosition = -1;
                }
                else
                {
                    // Seek already ongoing, wait until that has been completed.
                    playbackTarget.NextPosition = position;
                }

                // Set in both branches so the slider sync timer waits until the target reports the
                // seek has finished.
                playbackTarget.SeekCompleted = false;
                return true;
            }
            // False when the target cannot seek; callers then leave the slider where it was.
            return false;
        }

        /// <summary>
        /// Update the execution position in relative delta time (seconds).
        /// </summary>
        /// <param name="seconds">Delta time (positive or negative) in seconds.</param>
        private void UpdatePositionRelative(double seconds)
        {
            // Out-of-range results are clamped to the start or the end of the production rather
            // than rejected.
            double seek = playbackTarget.CurrentPosition.TotalSeconds + seconds;
            if (seek < 0)
            {
                playbackTarget.CurrentPosition = new TimeSpan(0);
            }
            else if (seek > (Int32)playbackTarget.TotalDuration.TimeSpan.TotalSeconds)
            {
                playbackTarget.CurrentPosition = playbackTarget.TotalDuration.TimeSpan;
            }
            else
            {
                playbackTarget.CurrentPosition = TimeSpan.FromSeconds(seek);
            }
        }

        /// <summary>
        /// OnManipulationStarted occurs when the user input device (for example, a finger on a touch screen or a mouse)
        /// initially makes contact with the element.
        /// </summary>
        protected void PlayerControlManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Marks a touch in progress so the auto-hide timeout does not hide the overlay under
            // the user's finger.
            Model.ControlManipulation(true);

            if (e.OriginalSource == PlayPause)
            {
                PlayPauseManipulation(true);
            }
            if (e.OriginalSource == Forward)
            {
                ForwardManipulation(true);
            }
            if (e.OriginalSource == Rewind)
            {
                RewindManipulation(true);
            }

            // Handle click on the slider background.
            var targetAsGrid = e.OriginalSource as Grid;
            // A grid as wide as the slider is taken to be the slider's own background, so touches
            // there count as a jump to that point.
            if (targetAsGrid != null && PlayerSlider.ActualWidth == targetAsGrid.ActualWidth)
            {
                e.ManipulationContainer = PlayerSlider;
                if (Model.ProductionDuration != 0)
                {
                    // Set player time by manipulation X position within the slider.
                    if (UpdatePositionAbsolute((Int32)((e.ManipulationOrigin.X / PlayerSlider.Width) * Model.ProductionDuration)))
                    {
                        // With a width of 440 and X of 110, the slider is set to 0.25 and playback
                        // to a quarter of the duration, truncated to whole seconds.
                        PlayerSlider.Value = e.ManipulationOrigin.X / PlayerSlider.Width; // immediately update slider
                    }
                }
            }
        }

        /// <summary>
        /// ManipulationCompleted occurs when the manipulation and inertia on the Silverlight object are complete.
        /// </summary>
        protected void PlayerControlManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Ending the touch shows the overlay again and restarts the hide timeout.
            Model.ControlManipulation(false);

            if (e.OriginalSource == PlayPause)
            {
                PlayPauseManipulation(false);
            }
            if (e.OriginalSource == Forward)
            {
                ForwardManipulation(false);
            }
            if (e.OriginalSource == Rewind)
            {
                RewindManipulation(false);
            }
        }

        /// <summary>
        /// Pause toggle button tap start or completed, depending on the isTapped
        /// </summary>
        protected void PlayPauseManipulation(bool started)
        {
            Model.PlayPauseTapped(started);

            if (!started)
            {
                // PausedState is passed as the play flag, so the target's playing state is set
                // from the model's current PausedState value when the press ends.
                OnPlayPauseStatusChanged(Model.PausedState);
            }
        }

        /// <summary>
        /// Forward button manipulation start or completed, depending on the isTapped parameter
        /// </summary>
        protected void ForwardManipulation(bool started)
        {
            Model.ForwardTapped(started);
            
            // IsEnabled tells a hold apart from a tap; a tap has already seeked in its Tap handler
            // and must not seek again here.
            if (!started && seekPositionUpdateTimer.IsEnabled)
            {
                seekPositionUpdateTimer.Stop();
                // Applies every tick's step as one seek: for example, 4 ticks with HoldIncrement 5
                // move 20 seconds forward.
                UpdatePositionRelative(settings.HoldIncrement * timerTicks);
                RestartAfterSeek();
            }
        }

        /// <summary>
        ///  Rewind button manipulation start or completed, depending on the isTapped parameter
        /// </summary>
        protected void RewindManipulation(bool started)
        {
            Model.RewindTapped(started);

            if (!started && seekPositionUpdateTimer.IsEnabled)
            {
                seekPositionUpdateTimer.Stop();
                UpdatePositionRelative(-settings.HoldDecrement * timerTicks);
                RestartAfterSeek();
            }
        }

        private void StartSeeking(bool forward)
        {
            // Pause first and then reset the tick count before starting the timer, so the first
            // tick counts from zero.
            seekForward = forward;
            PauseWhileSeek();
            timerTicks = 0;
            seekPositionUpdateTimer.Start();
        }

        /// <summary>
        /// RewindTap function implements handler for tap on the rewind button.
        /// </summary>
        protected void RewindTap(object sender, GestureEventArgs e)
        {
            UpdatePositionRelative(-settings.TapDecrement);
        }

        /// <summary>
        /// RewindHold function implements handler for hold on the rewind button.
        /// </summary>
        protected void RewindHold(object sender, GestureEventArgs e)
        {
            StartSeeking(false);
        }

        /// <summary>
        /// ForwardTap function implements handler for tap on the forward button.
        /// </summary>
        protected void ForwardTap(object sender, GestureEventArgs e)
        {
            UpdatePositionRelative(settings.TapIncrement);
        }

        /// <summary>
        /// ForwardHold function implements handler for hold on the forward button.
        /// </summary>
        protected void ForwardHold(object sender, GestureEventArgs e)
        {
            StartSeeking(true);
        }

        /// <summary>
        /// Mouse Enter PlayerSlider handler.
        /// </summary>
        protected void PlayerSliderMouseEnter(object sender, MouseEventArgs e)
        {
            PauseWhileSeek();
        }
        /// <summary>
        /// MouseMove PlayerSlider handler.
        /// </summary>
        protected void PlayerSliderMouseMove(object sender, MouseEventArgs e)
        {
            // Maps the finger position to the slider's 0..1 range, e.g. X 220 on a 440 wide slider
            // gives 0.5; the player moves only on MouseLeave.
            PlayerSlider.Value = (e.GetPosition(PlayerSlider).X) / PlayerSlider.Width;
        }

        /// <summary>
        /// MouseLeave PlayerSlider handler.
        /// </summary>
        protected void PlayerSliderMouseLeave(object sender, MouseEventArgs e)
        {
            var sliderPosition = new Point(0, 0);
            try
            {
                // TransformToVisual throws ArgumentException when the slider is not in the visual
                // tree; the position then stays at the origin.
                var sliderTransform = PlayerSlider.TransformToVisual(Application.Current.RootVisual as FrameworkElement);
                sliderPosition = sliderTransform.Transform(new Point(0, 0));
            }
            catch (ArgumentException)
            {
            }

            // The slider's vertical position is compared to the host content width; only when it
            // is not greater is the drag turned into a seek.
            if ((sliderPosition.Y) <= Application.Current.Host.Content.ActualWidth)
            {
                UpdatePositionAbsolute(PlayerSlider.Value * Model.ProductionDuration);
            }

            // Runs even when no seek was made, so playback and slider sync always resume after a
            // drag.
            RestartAfterSeek();
        }

        private void PauseWhileSeek()
        {
            // Only playback that was running is paused and remembered, so a user pause is not
            // undone by RestartAfterSeek.
            if (Model.PausedState == false)
            {
                playbackPausedWhileSeeking = true;
                OnPlayPauseStatusChanged(false);
            }

            sliderValueRequestTimer.Stop();
        }

        private void RestartAfterSeek()
        {
            if (playbackPausedWhileSeeking)
            {
                playbackPausedWhileSeeking = false;
                OnPlayPauseStatusChanged(true);
            }

            sliderValueRequestTimer.Start();
        }

        /// <summary>
        /// Prepare for shutdown of the control, removing references and resources as 
        /// necessary.
        /// </summary>
        public void ReleaseResources()
        {
            // Need to stop the timer to enable GC to release the resources from the control
            // since the Dispatcher object will otherwise keep a reference to the timer.
            sliderValueRequestTimer.Stop();
            // Both timers are stopped because either one would keep the control alive through the
            // dispatcher.
            seekPositionUpdateTimer.Stop();
        }

#region variables

        /// <summary>
        /// True only between PauseWhileSeek and RestartAfterSeek when this control itself paused
        /// playback.
        /// </summary>
        private bool playbackPausedWhileSeeking;

        private PlayerSettings settings;
        private bool seekForward = false;

        /// <summary>
        /// Timer to fetch values from the player whenever playing and not seeking
        /// </summary>
        private DispatcherTimer sliderValueRequestTimer;

        /// <summary>
        /// Timer to fetch values from the player whenever user is seeking
        /// </summary>
        private DispatcherTimer seekPositionUpdateTimer;

        /// <summary>
        /// Total ticks since last tick timer was reset. Used to calculate x*INCREMENT in 
        /// the timer tick function.
        /// </summary>
        private Int32 timerTicks;

        /// <summary>
        /// IPlaybackTarget to control
        /// </summary>
        private IPlaybackTarget playbackTarget;
        #endregion
    }
}
