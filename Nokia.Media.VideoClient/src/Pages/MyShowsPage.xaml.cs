/*
 * Lists the watched productions from App.WatchedProductionHistory inside a pivot. When a touch
 * starts on the list, a handler records whether it landed on a thumbnail image or rectangle. The
 * selection handler reads that flag and opens either the player or the production details page.
 * OpenMyShowsPage can ask for the watched-shows pivot item through a query parameter.
 * OnNavigatedTo gives a pivot index restored from State precedence over that query, and
 * OnNavigatedFrom captures the current index.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.ViewModels;

namespace Nokia.Media.VideoClient.Pages
{
  public partial class MyShowsPage : PhonePageBase
  {

    private const string PageUri = "/Pages/MyShowsPage.xaml";

    private const string NavigationUriFormat = "{0}?{1}={2}";

    private const string SelectedPivotItemParameter = "SelectedPivotItem";

    /// <summary>
    /// This must match the x:Name of the pivot item in XAML, because the query value is compared
    /// against it.
    /// </summary>
    private const string HistoryPivotItemName = "WatchedShowsPivotItem";

    private MyShowsViewModel viewModel;

    /// <summary>
    /// The selection handler reads this flag, which holds the outcome of the most recent
    /// manipulation start on the list: true opens the player, false opens the details.
    /// </summary>
    private bool watchedProductionThumbnailSelected;

    private MyShowsViewModel ViewModel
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

    public MyShowsPage()
    {
      this.InitializeComponent();
      this.ViewModel = new MyShowsViewModel(App.WatchedProductionHistory);
      this.MessageDialog = new MessageDialog();
      this.LayoutRoot.Children.Add(this.MessageDialog);
    }

    private void WatchedProductionsListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var productionList = sender as ListBox;

      if(productionList == null)
      {
        throw new NullReferenceException("Selected WatchedProductionThumbnail ListBox null");
      }

      // Resetting the selection to -1 further down raises this handler again; this check turns
      // that second call into a no-op.
      if(productionList.SelectedIndex != -1)
      {
        var productionEntity = productionList.SelectedItem as ProductionEntity;
        // An item that is missing, not a production or expired is ignored, but its selection is
        // still cleared.
        if(productionEntity != null && productionEntity.IsExpired == false)
        {
          if(this.watchedProductionThumbnailSelected)
          {
            Logger.WriteToLogger("MyShowsPage WatchedProductions items -> Selected for playing: " + productionEntity.EntityId + ", " + productionEntity.Name);
            // The analytics source is set before the player opens, so the player page can report
            // where playback started.
            GetAnalytics().MediaOpenSourceScreen = "watchedScreen";
            VideoPlayerPageBase.OpenPlayerPage(productionEntity, this.ViewModel);

          }
          else
          {
            Logger.WriteToLogger("MyShowsPage WatchedProductions items -> Selected for details: " + productionEntity.EntityId + ", " + productionEntity.Name);
            ProductionPage.OpenProductionPage(productionEntity);
          }
        }

        // Clearing the selection allows the same item to be tapped again.
        productionList.SelectedIndex = -1;
      }
    }

    private void WatchedProductionsListManipulationStarted(object sender, ManipulationStartedEventArgs e)
    {
      if(e.OriginalSource is Image || e.OriginalSource is System.Windows.Shapes.Rectangle)
      {
        this.watchedProductionThumbnailSelected = true;
        return;
      }

      this.watchedProductionThumbnailSelected = false;
    }


    /// <summary>
    /// With true, the address becomes
    /// "/Pages/MyShowsPage.xaml?SelectedPivotItem=WatchedShowsPivotItem".
    /// </summary>
    public static void OpenMyShowsPage(bool showHistoryWhenOpened = false)
    {
      if (showHistoryWhenOpened)
      {
        string url = string.Format(
          NavigationUriFormat, PageUri, 
          SelectedPivotItemParameter, HistoryPivotItemName);
        
        OpenPage(url);
      }
      else
      {
        OpenPage(PageUri);
      }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);

      // A fresh instance gets the base class's SelectedIndex pushed into the pivot.
      if (this.NewInstance)
      {
        this.MyShowsPivotControl.SelectedIndex = this.SelectedIndex;
      }

      // The query applies only when State has no saved index, so a restored selection wins over
      // the requested item.
      if (this.NavigationContext != null
        && this.State.ContainsKey(PhonePageBaseSelectedIndexKey) == false)
      {
        var queryString = this.NavigationContext.QueryString;

        if (queryString.ContainsKey(SelectedPivotItemParameter))
        {
          var pivotItemName = queryString[SelectedPivotItemParameter];
          if (pivotItemName == HistoryPivotItemName)
          {
            // The index is looked up from the item's position, so it stays correct if the pivot
            // items are reordered.
            this.SelectedIndex = this.MyShowsPivotControl.Items.IndexOf(WatchedShowsPivotItem);
            this.MyShowsPivotControl.SelectedIndex = this.SelectedIndex;
          }
        }
      }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      // The pivot index is captured before the base runs so it can be restored on return.
      this.SelectedIndex = this.MyShowsPivotControl.SelectedIndex;
      base.OnNavigatedFrom(e);
    }
    
  }
}
