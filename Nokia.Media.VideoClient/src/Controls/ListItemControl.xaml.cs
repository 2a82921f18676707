/*
 * Displays one list row: a title, up to two detail lines, a thumbnail and playable/expired flags,
 * all held as dependency properties that the control's XAML binds to through LayoutRoot's data
 * context. Three flags drive derived state through change callbacks. JoinedTilt sets the privately
 * settable SplitTilt to its opposite, TitleOnlyItem picks either a centered single-line or a
 * multi-line details wrapper style, and Expired swaps the title and detail styles for dimmed ones.
 * All styles are looked up by key in the application's resources. The constructor assigns the
 * values those callbacks would produce, because a property left at its default never triggers its
 * callback.
 */
using System.Windows;
using System.Windows.Controls;
using Nokia.Media.VideoClient.Effects.Tilt;

namespace Nokia.Media.VideoClient.Controls
{
    /// <summary>
    /// Generic list item control that can display Episode/Season tile or regular, Media or Folder tile.
    /// </summary>
    public partial class ListItemControl
    {
        #region StyleConstants
        /// <summary>
        /// Keys of Style resources in Application.Current.Resources; the centered wrapper is for
        /// title-only items and the dimmed pair is for expired items.
        /// </summary>
        private const string SingleLineDetailsStyleName = "CenteredListItemDetailsWrapperStyle";
        private const string MultiLineDetailsStyleName = "ListItemDetailsWrapperStyle";
        private const string GeneralTitleStyleName = "GeneralListItemTitleStyle";
        private const string GeneralDetailStyleName = "GeneralOneLineTextElementStyle";
        private const string ExpiredTitleStyleName = "DimmedGeneralListItemTitleStyle";
        private const string ExpiredDetailStyleName = "DimmedGeneralOneLineTextElementStyle";
        #endregion StyleConstants

        #region NamedElementsConstants
        /// <summary>
        /// Each name is passed as the registered dependency property name below and equals the name
        /// of the CLR wrapper property it backs, so rename both together.
        /// </summary>
        private const string JoinedTiltName = "JoinedTilt";
        private const string TitleOnlyItemName = "TitleOnlyItem";
        private const string TitleName = "Title";
        private const string FirstDetailName = "FirstDetail";
        private const string SecondDetailName = "SecondDetail";
        private const string ThumbnailName = "Thumbnail";
        private const string PlayableName = "Playable";
        private const string ExpiredName = "Expired";
        private const string SplitTiltName = "SplitTilt";
        private const string DetailsWrapperStyleName = "DetailsWrapperStyle";
        private const string TitleStyleName = "TitleStyle";
        private const string DetailStyleName = "DetailStyle";
        #endregion NamedElementsConstants

        #region DependencyProperties
        /// <summary>
        /// The change callback keeps SplitTilt equal to the opposite of this flag.
        /// </summary>
        public static readonly DependencyProperty JoinedTiltProperty =
            DependencyProperty.Register(
                JoinedTiltName,
                typeof(bool),
                typeof(ListItemControl),
                new PropertyMetadata(OnJoinedTiltChanged));

        /// <summary>
        /// The change callback chooses the details wrapper style from this flag.
        /// </summary>
        public static readonly DependencyProperty TitleOnlyItemProperty =
            DependencyProperty.Register(
                TitleOnlyItemName,
                typeof(bool),
                typeof(ListItemControl),
                new PropertyMetadata(OnTitleOnlyItemChanged));

        /// <summary>
        /// Title, detail and thumbnail values have no metadata, so they default to null and run no
        /// code when they change.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(
                TitleName,
                typeof(string),
                typeof(ListItemControl),
                null);

        public static readonly DependencyProperty FirstDetailProperty =
            DependencyProperty.Register(
                FirstDetailName,
                typeof(string),
                typeof(ListItemControl),
                null);

        public static readonly DependencyProperty SecondDetailProperty =
            DependencyProperty.Register(
                SecondDetailName,
                typeof(string),
                typeof(ListItemControl),
                null);

        public static readonly DependencyProperty ThumbnailProperty =
            DependencyProperty.Register(
                ThumbnailName,
                typeof(string),
                typeof(ListItemControl),
                null);

        /// <summary>
        /// Playable has no callback; it defaults to false and changing it runs no code in this
        /// class.
        /// </summary>
        public static readonly DependencyProperty PlayableProperty =
            DependencyProperty.Register(
                PlayableName,
                typeof(bool),
                typeof(ListItemControl),
                null);

        /// <summary>
        /// The change callback switches both the title and the detail style between the normal and
        /// dimmed variants.
        /// </summary>
        public static readonly DependencyProperty ExpiredProperty =
            DependencyProperty.Register(
                ExpiredName,
                typeof(bool),
                typeof(ListItemControl),
                new PropertyMetadata(OnExpiredChanged));

        /// <summary>
        /// Derived from JoinedTilt. Its setter is private, so outside code cannot make the two tilt
        /// flags agree.
        /// </summary>
        public static readonly DependencyProperty SplitTiltProperty =
            DependencyProperty.Register(
                SplitTiltName,
                typeof(bool),
                typeof(ListItemControl),
                null);

        /// <summary>
        /// The three style properties have private setters and exist only so the XAML can bind to
        /// them through the LayoutRoot data context.
        /// </summary>
        public static readonly DependencyProperty DetailsWrapperStyleProperty =
            DependencyProperty.Register(
                DetailsWrapperStyleName,
                typeof(Style),
                typeof(ListItemControl),
                null);

        /// <summary>
        /// Set only by the constructor defaults and by OnExpiredChanged, always together with
        /// DetailStyle.
        /// </summary>
        public static readonly DependencyProperty TitleStyleProperty =
            DependencyProperty.Register(
                TitleStyleName,
                typeof(Style),
                typeof(ListItemControl),
                null);

        public static readonly DependencyProperty DetailStyleProperty =
            DependencyProperty.Register(
                DetailStyleName,
                typeof(Style),
                typeof(ListItemControl),
                null);
        #endregion DependencyProperties

        /// <summary>
        /// Constructor for ListItemControl.
        /// </summary>
        public ListItemControl()
        {
            // InitializeComponent must run first so that LayoutRoot exists before its data context
            // is assigned.
            InitializeComponent();
            // Only LayoutRoot gets this control as its data context; the control's own DataContext
            // is left to be inherited from its parent.
            LayoutRoot.DataContext = this;
            // Defaults are set explicitly because the change callbacks do not run while properties
            // stay at their default values.
            InitializeTiltEffect();            
            InitializeListItemStyles();
        }

        private void InitializeListItemStyles()
        {
            // Matches TitleOnlyItem and Expired both being false, the state their callbacks would
            // otherwise produce.
            DetailsWrapperStyle = Application.Current.Resources[MultiLineDetailsStyleName] as Style;
            TitleStyle = Application.Current.Resources[GeneralTitleStyleName] as Style;         
            DetailStyle = Application.Current.Resources[GeneralDetailStyleName] as Style;
        }

        private void InitializeTiltEffect()
        {
            // JoinedTilt already defaults to false, so this assignment raises no callback, and
            // SplitTilt has to be set directly.
            JoinedTilt = false;
            SplitTilt = true;
        }

        #region DependenyPropertyCallbacks
        private static void OnJoinedTiltChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When d is not a ListItemControl the cast yields null and the callback does nothing.
            var listItemControl = d as ListItemControl;
            if (listItemControl != null)
            {
                // For example, setting JoinedTilt to true makes SplitTilt false, and setting it
                // back to false makes SplitTilt true again.
                listItemControl.SplitTilt = listItemControl.JoinedTilt ? false : true;
            }
        }

        private static void OnTitleOnlyItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listItemControl = d as ListItemControl;
            if (listItemControl != null)
            {
                // Inside the callback the property already holds the new value. True gives the
                // centered single-line wrapper; false restores the multi-line wrapper that the
                // constructor sets by default.
                listItemControl.DetailsWrapperStyle = listItemControl.TitleOnlyItem ? Application.Current.Resources[SingleLineDetailsStyleName] as Style :
                                                                                      Application.Current.Resources[MultiLineDetailsStyleName] as Style;
            }
        }

        private static void OnExpiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listItemControl = d as ListItemControl;
            if (listItemControl != null)
            {
                // Title and detail switch together, so an expired item dims both lines. Setting
                // Expired back to false restores the general styles.
                listItemControl.TitleStyle = listItemControl.Expired ? Application.Current.Resources[ExpiredTitleStyleName] as Style :
                                                                       Application.Current.Resources[GeneralTitleStyleName] as Style;
                listItemControl.DetailStyle = listItemControl.Expired ? Application.Current.Resources[ExpiredDetailStyleName] as Style :
                                                                        Application.Current.Resources[GeneralDetailStyleName] as Style;
            }
        }
        #endregion DependenyPropertyCallbacks

        #region Properties
        /// <summary>
        /// Used to indicate whether JoinedTilt effect should be used.
        /// </summary>
        public bool JoinedTilt
        {
            get { return (bool)GetValue(JoinedTiltProperty); }
            set { SetValue(JoinedTiltProperty, value); }
        }

        /// <summary>
        /// Used to indicate whether the item should only display the Title without Details.
        /// </summary>
        public bool TitleOnlyItem
        {
            get { return (bool)GetValue(TitleOnlyItemProperty); }
            set { SetValue(TitleOnlyItemProperty, value); }
        }

        /// <summary>
        /// Used to set the title of list item.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Used to set the first detail of list item.
        /// </summary>
        public string FirstDetail
        {
            get { return (string)GetValue(FirstDetailProperty); }
            set { SetValue(FirstDetailProperty, value); }
        }

        /// <summary>
        /// Used to set the second detail of list item.
        /// </summary>
        public string SecondDetail
        { 
            get { return (string)GetValue(SecondDetailProperty); }
            set { SetValue(SecondDetailProperty, value); }
        }

        /// <summary>
        /// Path to thumbnail image of list item.
        /// </summary>
        public string Thumbnail
        { 
            get { return (string)GetValue(ThumbnailProperty); }
            set { SetValue(ThumbnailProperty, value); }
        }

        /// <summary>
        /// Used to indicate whether list item should show playable thumbnail overlay effect or not.
        /// </summary>
        public bool Playable
        {
            get { return (bool)GetValue(PlayableProperty); }
            set { SetValue(PlayableProperty, value); }
        }

        /// <summary>
        /// Used to indicate whether list item should show expired thumbnail overlay effect or not.
        /// </summary>
        public bool Expired
        {
            get { return (bool)GetValue(ExpiredProperty); }
            set { SetValue(ExpiredProperty, value); }
        }

        /// <summary>
        /// Used to indicate whether SplitTilt effect should be used.
        /// </summary>
        public bool SplitTilt
        {
            get { return (bool)GetValue(SplitTiltProperty); }
            // Written only by OnJoinedTiltChanged and InitializeTiltEffect.
            private set { SetValue(SplitTiltProperty, value); }
        }

        /// <summary>
        /// Used to set the style of details wrapper.
        /// </summary>
        public Style DetailsWrapperStyle
        {
            get { return (Style)GetValue(DetailsWrapperStyleProperty); }
            // Written only by the constructor and by OnTitleOnlyItemChanged.
            private set { SetValue(DetailsWrapperStyleProperty, value); }
        }

        /// <summary>
        /// Used to set the style of title.
        /// </summary>
        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            private set { SetValue(TitleStyleProperty, value); }
        }

        /// <summary>
        /// Used to set the style of details.
        /// </summary>
        public Style DetailStyle
        {
            get { return (Style)GetValue(DetailStyleProperty); }
            private set { SetValue(DetailStyleProperty, value); }
        }
        #endregion Properties 
    }
}
