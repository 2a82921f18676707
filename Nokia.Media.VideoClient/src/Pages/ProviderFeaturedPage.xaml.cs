/*
 * Lists a provider's featured productions and acts on a picked item. On the first navigation, the
 * query string's providerEntityId makes the view model fetch the list. A selection then either
 * plays the production or opens its production page, depending on whether the touch began on an
 * Image or a Rectangle. An item whose ContentProtection is empty is treated as lacking full
 * metadata, and its complete entity is fetched before either action. The selection is cleared
 * after each pick.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
    [ExcludeFromCodeCoverage]
    public partial class ProviderFeaturedPage : PhonePageBase
    {
        private ProviderFeaturedViewModel viewModel;

        private ProviderFeaturedViewModel ViewModel 
        { 
            get
            {
                return viewModel;
            }
            
            // Sets BaseViewModel and DataContext as well, so PhonePageBase and the bindings use
            // this same instance.
            set
            {
                BaseViewModel = value;
                viewModel = value;
                DataContext = value;
            }
        }

        /// <summary>
        /// Written by ManipulationStarted and read by the SelectionChanged that follows the same
        /// tap; true means play, false means show details.
        /// </summary>
        private bool featuredProductionThumbnailSelected;

        public ProviderFeaturedPage()
        {
            InitializeComponent();

            ViewModel = new ProviderFeaturedViewModel(App.ApiClient);

            // Created after the base constructor has run. The base hands it to its DialogService
            // at Loaded, and adding it to LayoutRoot puts it in the visual tree.
            MessageDialog = new MessageDialog();
            LayoutRoot.Children.Add(MessageDialog);
        }

        private void FeaturedProductionsListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var list = sender as ListBox;

            if (list == null)
            {
                throw new System.NullReferenceException("Selected ProductionThumbnail ListBox null");
            }

            // Resetting SelectedIndex to -1 at the end raises SelectionChanged again; this check
            // makes that second call do nothing.
            if (list.SelectedIndex != -1)
            {
                var listItem = list.SelectedItem as ProductionEntity;

                // Expired items and items that aren't a ProductionEntity do nothing, but they are
                // still deselected.
                if (listItem != null && !listItem.IsExpired)
                {
                    if (featuredProductionThumbnailSelected)
                    {
                        Logger.WriteToLogger(
                            "ProviderFeaturedPage ProviderFeaturedProductions -> Selected for playing: " + 
                            listItem.EntityId + ", " + listItem.Name);
                        GetAnalytics().MediaOpenSourceScreen = "providerFeaturedScreen";

                        // Without ContentProtection the full entity is fetched first, and
                        // LaunchPlayerWithFetchedFeaturedProduction then plays it or shows the
                        // player error.
                        if (string.IsNullOrEmpty(listItem.ProductionMedia.ContentProtection))
                        {
                            Logger.WriteToLogger(
                                "ProviderFeaturedPage ProviderFeaturedProductions -> Complete Production metadata missing, " +
                                "request full metadata for entityId: " + listItem.EntityId);

                            App.ApiClient.GetProductionEntity(listItem.EntityId, LaunchPlayerWithFetchedFeaturedProduction);
                        }
                        else
                        {
                            VideoPlayerPageBase.OpenPlayerPage(listItem, ViewModel);
                        }
                    }
                    else
                    {
                        Logger.WriteToLogger(
                            "ProviderFeaturedPage ProviderFeaturedProductions -> Selected for details: " + listItem.EntityId + ", " +
                            listItem.Name);
                        if (string.IsNullOrEmpty(listItem.ProductionMedia.ContentProtection))
                        {
                            // The loading indicator stays on until the fetch callback, which
                            // clears it whatever the outcome.
                            GlobalLoading.Instance.IsLoading = true;
                            Logger.WriteToLogger(
                                "ProviderFeaturedPage ProviderFeaturedProductions -> Complete Production metadata missing, " +
                                "request full metadata for entityId: " + listItem.EntityId);

                            App.ApiClient.GetProductionEntity(
                                listItem.EntityId, 
                                (completeProductionEntity, error) =>
                                {
                                    GlobalLoading.Instance.IsLoading = false;

                                    // Needs both no error and an entity. A null entity with no
                                    // error still goes to the error dialog, with a null error.
                                    if (error == null && completeProductionEntity != null)
                                    {
                                        ProductionPage.OpenProductionPage(completeProductionEntity, false);
                                    }
                                    else
                                    {
                                        ViewModel.DisplayErrorDialogOnUserAction(error);
                                    }
                                });
                        }
                        else
                        {
                            ProductionPage.OpenProductionPage(listItem, false);
                        }
                    }
                }

                list.SelectedIndex = -1;
            }
        }

        private void FeaturedProductionsListManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Any element other than an Image or a Rectangle, such as text, makes the pick open
            // details instead of playing.
            featuredProductionThumbnailSelected = e.OriginalSource is Image || e.OriginalSource as Rectangle != null;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // NewInstance is still true only before the first Loaded, so returning to a page kept
            // in memory doesn't fetch the list again.
            if (NewInstance && NavigationContext.QueryString.ContainsKey("providerEntityId"))
            {
                viewModel.FetchProviderFeaturedProductions(NavigationContext.QueryString["providerEntityId"]);
            }
        }
    }
}
