/*
 * Shows one series and its productions in a pivot. OpenSeriesPage hands the series to the view
 * model and navigates, optionally adding a query parameter that selects the productions pivot
 * item. ManipulationStarted records whether a touch began on the thumbnail image, and the
 * following SelectionChanged uses that flag to either play the production or open its details
 * page. OnNavigatedTo fetches the first page of productions for a new instance and chooses the
 * pivot item, and OnNavigatedFrom saves the current pivot index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Nokia.InAppAnalytics;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.Pages
{
    /// <summary>
    /// Page for Series
    /// </summary>
    public partial class SeriesPage: PhonePageBase
    {
        private const string PageUri = "/Pages/SeriesPage.xaml";
        private const string StoredSeriesEntityKey = "StoredSeriesEntity";
        /// <summary>
        /// With the constants below this yields
        /// "/Pages/SeriesPage.xaml?SelectedPivotItem=SeriesProductionsPivotItem".
        /// </summary>
        private const string SeriesPageNavigationUriFormat = "{0}?{1}={2}";

        private const string SelectedPivotItemParameter = "SelectedPivotItem";
        private const string SeriesProductionsPivotItemName = "SeriesProductionsPivotItem";
      
        private SeriesViewModel viewModel;
        protected SeriesViewModel ViewModel
        {
            set
            {
                // The base page, the typed field and the bindings all get the same instance, so
                // the three stay in sync.
                this.BaseViewModel = value;
                this.viewModel = value;
                this.DataContext = value;
            }
            get
            {
                return this.viewModel;
            }
        }

        /// <summary>
        /// Holds the result of the most recent manipulation start and is only read when the list
        /// selection changes.
        /// </summary>
        private bool productionThumbnailSelected;
        
        public SeriesPage()
        {
            this.InitializeComponent();

            this.ViewModel = new SeriesViewModel(App.ApiClient);

            this.SeriesProductionsList.SelectionChanged 
                += new SelectionChangedEventHandler(SeriesProductionsListSelectionChanged);
            
            this.SeriesProductionsList.ManipulationStarted 
                += new EventHandler<ManipulationStartedEventArgs>(SeriesProductionsListManipulationStarted);

            this.MessageDialog = new MessageDialog();
            // Adding the dialog to LayoutRoot places it inside this page's visual tree so it can
            // be shown over the content.
            this.LayoutRoot.Children.Add(this.MessageDialog);
        }

        private void SeriesProductionsListSelectionChanged(object sender, RoutedEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb == null)
            {
                throw new System.NullReferenceException(
                    "The lb is not set in SeriesPage");
            }

            // Resetting the selection at the end of this handler raises SelectionChanged again
            // with -1, and this check makes that second call do nothing.
            if (lb.SelectedIndex != -1)
            {
                ProductionEntity pe = lb.SelectedItem as ProductionEntity;

                // Expired productions and items that are not productions are ignored, but their
                // selection is still cleared below.
                if (pe != null && !pe.IsExpired)
                {
                    if (this.productionThumbnailSelected)
                    {
                        //Open the production
                        Logger.WriteToLogger("Series view Productions list-> Selected for playing: " +
                                    pe.EntityId + ", " + pe.Name);

                        GetAnalytics().MediaOpenSourceScreen = "seriesScreen";
                        
                        VideoPlayerPageBase.OpenPlayerPage(pe, ViewModel);
                    }
                    else
                    {
                        //Open production view
                        Logger.WriteToLogger("Series view Productions list -> Selected for details: " +
                                    pe.EntityId + ", " + pe.Name);

                        ProductionPage.OpenProductionPage(pe, true);
                    }
                }

                // Clearing the selection lets the same item be tapped again, because reselecting
                // an already selected item raises no event.
                lb.SelectedIndex = -1;
            }
        }

        private void SeriesProductionsListManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // A touch on the image or on a rectangle counts as a thumbnail tap and leads to
            // playback; a touch anywhere else in the row opens the details page.
            if (e.OriginalSource is System.Windows.Controls.Image ||
                e.OriginalSource is System.Windows.Shapes.Rectangle)
            {
                this.productionThumbnailSelected = true;
            }
            else
            {
                this.productionThumbnailSelected = false;
            }
        }

        /// <summary>
        /// Opens Series Page
        /// </summary>
        public static void OpenSeriesPage(SeriesEntity se,
            bool showSeriesProductionsPivotItemWhenOpened = false)
        {
            // The navigation URI carries no series data, so the entity is passed through the view
            // model instead.
            SeriesViewModel.CreateReferenceToSeriesEntity(ref se);

            if (showSeriesProductionsPivotItemWhenOpened)
            {
                string navigationUrl = string.Format(SeriesPageNavigationUriFormat, PageUri, 
                    SelectedPivotItemParameter, SeriesProductionsPivotItemName);
                
                PhonePageBase.OpenPage(navigationUrl);
            }
            else
            {
                PhonePageBase.OpenPage(PageUri);
            }
        }

        /// <summary>
        /// OnNavigatedTo event
        /// Fetches SeriesPage, if this instance is new
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //check if a new instance is in question
            if (this.NewInstance)
            {
                //get the series productions page information
                this.ViewModel.FetchSeriesProductionsPage(0,this.viewModel.SeriesProductions.PageSize);

                // Restores the pivot position kept in SelectedIndex by the base page.
                this.SeriesPivotControl.SelectedIndex = this.SelectedIndex;
            }

            // The query parameter is applied only when no pivot index was saved in page state, so
            // a restored position takes precedence over the link.
            if (this.NavigationContext != null &&
                !this.State.ContainsKey(PhonePageBaseSelectedIndexKey))
            {
                IDictionary<string, string> queryString = NavigationContext.QueryString;

                if(queryString.ContainsKey(SelectedPivotItemParameter))
                {
                    string pivotItemName = queryString[SelectedPivotItemParameter];

                    if (pivotItemName == SeriesProductionsPivotItemName)
                    {
                        // The index is looked up from the pivot item itself, so it stays correct
                        // if the pivot items are reordered.
                        this.SelectedIndex = this.SeriesPivotControl.Items.IndexOf(this.SeriesProductionsPivotItem);
                        this.SeriesPivotControl.SelectedIndex = this.SelectedIndex;
                    }
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Records the current pivot item so it can be selected again when the page is returned
            // to.
            this.SelectedIndex = this.SeriesPivotControl.SelectedIndex;
            base.OnNavigatedFrom(e);
        }
    }
}
