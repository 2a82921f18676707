using Nokia.InAppAnalytics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;

using Nokia.Media.VideoClient.Resources.Localization; 
using Microsoft.Phone.Controls;
using Nokia.Media.VideoClient.Common;


namespace Nokia.Media.VideoClient.Controls
{
    /// <summary>
    /// ThumbNailControl handles the showing of an async image from web along with its background
    /// images
    /// </summary>
    public partial class ThumbnailControl : UserControl 

    {
        #region ThumbnailDisabled

        /// <summary>
        /// Identifies the ThumbnailDisabled dependency property
        /// </summary>
        public static readonly DependencyProperty ThumbnailDisabledProperty =
            DependencyProperty.Register(
            "ThumbnailDisabled",
            typeof(bool),
            typeof(ThumbnailControl),
            new PropertyMetadata(OnThumbnailDisabledChanged));

        /// <summary>
        /// Disabled (expired) thumbnails are drawn at 60% opacity, and enabled ones at full
        /// opacity.
        /// </summary>
        private const Double ExpiredItemOpacity = 0.6;
        private const Double ValidItemOpacity = 1.0;

        /// <summary>
        /// Gets or sets the boolean whether this thumbnail is disabled or not
        /// </summary>
        public bool ThumbnailDisabled
        {
            get { return (bool)GetValue(ThumbnailDisabledProperty); }
            set { SetValue(ThumbnailDisabledProperty, value); }
        }
        #endregion

        #region SourceProperty

        /// <summary>
        /// the DependencyProperty for the source
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
              "Source",
              typeof(string),
              typeof(ThumbnailControl),
              null
            );

        /// <summary>
        /// the uri path to the image
        /// </summary>
        public string Source
        {
            get
            {
                return (string)GetValue(SourceProperty);
            }

            set
            {
                SetValue(SourceProperty, value);
            }
        }
        #endregion

        #region StretchProperty

        /// <summary>
        /// the DependencyProperty for the image stretch
        /// </summary>
        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register(
              "Stretch",
              typeof(Stretch),
              typeof(ThumbnailControl),
              null
            );

        /// <summary>
        /// Image stretch property to set for image hosting
        /// </summary>
        public Stretch Stretch
        {
            get
            {
                return (Stretch)GetValue(StretchProperty);
            }

            set
            {
                SetValue(StretchProperty, value);
            }
        }

        #endregion

        #region PlayButtonVisibilityProperty

        /// <summary>
        /// the DependencyProperty for the PlayButton visibility
        /// </summary>
        public static readonly DependencyProperty PlayButtonVisibilityProperty
            = DependencyProperty.Register(
              "PlayButtonVisibility",
              typeof(Visibility),
              typeof(ThumbnailControl),
              null
            );


        /// <summary>
        /// Visibility of play button
        /// </summary>
        public Visibility PlayButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(PlayButtonVisibilityProperty);
            }

            set
            {
                SetValue(PlayButtonVisibilityProperty, value);
            }
        }
        #endregion

      
        /// <summary>
        /// Constructor
        /// </summary>
        public ThumbnailControl()
        {
            // Required to initialize variables
            InitializeComponent();

            // Set data Context to thumbnailcontrol, so that we can use
            // binding to its own properties
            LayoutRoot.DataContext = this;

            // By default the thumbnail is not disabled
            this.ThumbnailDisabled = false;

            // By default the play button is hidden.
            PlayButtonVisibility = Visibility.Collapsed;

         
        }

        /// <summary>
        /// OnThumbnailDisabledChanged handles the way ThumbnailControl
        /// works depending on whether its disabled or not
        /// </summary>
        /// <param name="d">The object</param>
        /// <param name="e">The arguments for event</param>
        private static void OnThumbnailDisabledChanged(DependencyObject d, 
                                DependencyPropertyChangedEventArgs e)
        {
            // The callback is static and shared by every instance, so it has to cast to find which
            // control changed.
            ThumbnailControl thumbnailControl = d as ThumbnailControl;

            if (thumbnailControl != null)
            {
                // Only the main image is dimmed; the background and the play button images keep
                // their opacity.
                thumbnailControl.ThumbnailImage.Opacity = ((bool)e.NewValue) ? 
                    ExpiredItemOpacity : ValidItemOpacity;
            }
        }

        
    }


}
