/*
 * Shows one production's details through a ProductionViewModel backed by App.ApiClient, with a
 * Play button in the application bar. OpenProductionPage hands the entity to
 * ProductionViewModel.CreateReferenceToProduction before navigating. OnNavigatedTo, for a new
 * instance, parses the query string and copies that referenced entity into PreLoadedData, so the
 * handover has to come before the navigation. Both the Play button and a tap on the thumbnail play
 * PreLoadedData. Every arrival calls RefreshProperties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Effects.Tilt;
using Nokia.Media.VideoClient.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Nokia.Media.VideoClient.ViewModels;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.Pages
{
  public partial class ProductionPage : PhonePageBase
  {

    private const string PageUri = "/Pages/ProductionPage.xaml";

    private const string UrlQuerySeparator = "?";

    /// <summary>
    /// This is appended directly after the parameter name, which gives
    /// "SeriesPageNavigationEnabled=false".
    /// </summary>
    private const string EqualsFalse = "=false";

    private ProductionViewModel viewModel;

    private ProductionViewModel ViewModel 
    {
      get
      {
        return this.viewModel;
      }

      set
      {
        this.BaseViewModel = value;
        this.viewModel = value;
        this.DataContext = value;
      }
    }

    public ProductionPage()
    {
      this.InitializeComponent();

      this.ViewModel = new ProductionViewModel(App.ApiClient);

      this.MessageDialog = new MessageDialog();
      this.LayoutRoot.Children.Add(this.MessageDialog);

      // The bar is built once, in the constructor, so the Play button exists before the first
      // navigation.
      this.ConstructPlaybackApplicationBar();
    }

    private void ConstructPlaybackApplicationBar()
    {
            ConstructApplicationBar(false);

            var appBarButtonPlay = new ApplicationBarIconButton(new Uri("/Images/Icons/videoclientplayer-playrest.png", UriKind.Relative));
            appBarButtonPlay.Text = ClientResources.ProductionPageAppBarPlayLabel;
            appBarButtonPlay.Click += this.PlayButtonClick;
            this.ApplicationBar.Buttons.Add(appBarButtonPlay);
        }

    private void PlayButtonClick(object sender, EventArgs e)
    {
      this.PlayProduction();
    }

    private void ProductionThumbnailTap(object sender, System.Windows.Input.GestureEventArgs e)
    {
      this.PlayProduction();
    }

		private void PlayProduction()
		{
			// PreLoadedData is filled by OnNavigatedTo, so playback depends on the page having
			// been navigated to first.
			var pe = ViewModel.PreLoadedData;

			Logger.WriteToLogger("Production view -> Selected for playing: " + pe.EntityId + ", " + pe.Name);

			GetAnalytics().MediaOpenSourceScreen = "productionScreen";

			VideoPlayerPageBase.OpenPlayerPage(pe, this.ViewModel);
		}

    private void SeriesLinkTap(object sender, System.Windows.Input.GestureEventArgs e)
    {
      var seriesEntity = ViewModel.Series;
      // When the production has no series, the tap does nothing.
      if(seriesEntity != null)
      {
        Logger.WriteToLogger("Production view -> Selected Series for details: " + seriesEntity.EntityId + ", " + seriesEntity.Name);
        SeriesPage.OpenSeriesPage(seriesEntity, true);
      }
    }

    public static void OpenProductionPage(ProductionEntity pe, bool disableFurtherNavigation = false)
    {
      // The entity is passed by reference, so the view model works on the same variable the caller
      // supplied.
      ProductionViewModel.CreateReferenceToProduction(ref pe);

      Uri uri;
      if (disableFurtherNavigation)
      {
        // The capacity is the exact final length: 26 + 27 + 1 + 6 = 60 characters for
        // "/Pages/ProductionPage.xaml?SeriesPageNavigationEnabled=false".
        var sb = new StringBuilder(PageUri,
          PageUri.Length + "SeriesPageNavigationEnabled".Length
          + UrlQuerySeparator.Length + EqualsFalse.Length);
        sb.Append(UrlQuerySeparator);
        sb.Append("SeriesPageNavigationEnabled");
        sb.Append(EqualsFalse);

        uri = new Uri(sb.ToString(), UriKind.Relative);
      }
      else
      {
        uri = new Uri(PageUri, UriKind.Relative);
      }
      
      // Throws when the application root is not a PhoneApplicationFrame, before any navigation is
      // attempted.
      var frame = Application.Current.RootVisual as PhoneApplicationFrame;
      if (frame == null)
      {
        throw new NullReferenceException("The root is not set in ProductionPage");
      }
      frame.Navigate(uri);
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);
      // Only a new instance parses the query and takes the referenced entity; a page returned to
      // from memory keeps its data.
      if (this.NewInstance)
      {
        IDictionary<string, string> queryString = this.NavigationContext.QueryString;
        viewModel.ParseNavigationQueryString(queryString);
        viewModel.AssignReferencedEntityToPreLoadedData();
      }

      // This runs on every arrival, including back navigation to an existing instance.
      viewModel.RefreshProperties();
    }
  }

}
