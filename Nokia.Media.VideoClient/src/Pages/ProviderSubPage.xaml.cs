/*
 * Shows a provider sub-page with a productions pivot and a LongListSelector of all series, driven
 * by a ProviderSubViewModel over App.ApiClient. OpenPage hands the data helper to
 * ProviderSubViewModel.CreateReferenceToDataHelper, then navigates with the entity's URL-encoded
 * name as Title. On a new instance, OnNavigatedTo checks State. When State has entries, it
 * restores the pivot index and the series list scroll offset and calls
 * LoadViewDataAfterTombStoning. When State is empty, it calls LoadViewData. OnNavigatedFrom saves
 * the pivot index and the scroll offset each time the page is left.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Controls;
using Nokia.Media.VideoClient.Extensions;
using Nokia.Media.VideoClient.ViewModels;
using System.Web;
using Nokia.Media.Video.Utils;

namespace Nokia.Media.VideoClient.Pages
{
  public partial class ProviderSubPage : PhonePageBase
  {
    /// <summary>
    /// The State entry holds a double, which is written by OnNavigatedFrom and read back with a
    /// cast.
    /// </summary>
    private const string AllSeriesLongListVerticalScrollOffsetKey = "AllSeriesLongListVerticalScrollOffset";

    private const string PageUri = "/Pages/ProviderSubPage.xaml";

    private const string TitleKey = "Title";

    /// <summary>
    /// The selection handler reads this flag, which holds the outcome of the most recent
    /// manipulation start on the productions list: true plays the production, false opens its
    /// details.
    /// </summary>
    private bool productionThumbnailSelected;

    private ProviderSubViewModel viewModel;

    private ProviderSubViewModel ViewModel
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

    public ProviderSubPage()
    {
      this.InitializeComponent();

      this.ViewModel = new ProviderSubViewModel(App.ApiClient);
      this.DataContext = this.ViewModel;

      this.MessageDialog = new MessageDialog();
      this.LayoutRoot.Children.Add(this.MessageDialog);
    }

    internal static void OpenPage(EntityBase entity, IProductionsDataHelper dataHelper)
    {
      // Both arguments are checked before anything is stored or navigated.
      if(entity == null)
      {
        throw new ArgumentNullException("ProviderSubPage entity is null");
      }

      if(dataHelper == null)
      {
        throw new ArgumentNullException("ProviderSubPage dataHelper is null");
      }

      // The helper is handed over before navigating, so the new page's view model can reach it.
      ProviderSubViewModel.CreateReferenceToDataHelper(ref dataHelper);

      var sb = new StringBuilder(PageUri);
      // A name such as "Drama & Comedy" becomes "?Title=Drama+%26+Comedy", so characters like the
      // ampersand cannot split the query.
      sb.Append("?").Append(TitleKey).Append("=").Append(HttpUtility.UrlEncode(entity.Name));
      OpenPage(sb.ToString());
    }

    private void ProductionsListManipulationStarted(object sender, System.Windows.Input.ManipulationStartedEventArgs e)
    {
      if(e.OriginalSource is System.Windows.Controls.Image
       || e.OriginalSource is System.Windows.Shapes.Rectangle)
      {
        this.productionThumbnailSelected = true;
        return;
      }

      this.productionThumbnailSelected = false;
    }

    private void ProductionsListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var productionsList = sender as ListBox;
      
      if(productionsList == null)
      {
        throw new NullReferenceException("ProviderSubPage -> Productions Selected ListBox null");
      }

      // Resetting the selection to -1 at the end raises this handler again; this check ignores
      // that call.
      if(productionsList.SelectedIndex != -1)
      {
        var productionEntity = productionsList.SelectedItem as ProductionEntity;
        if(productionEntity != null && productionEntity.IsExpired == false)
        {
          if(this.productionThumbnailSelected)
          {
            Logger.WriteToLogger("ProviderSubPage -> Productions selected for playing: " + productionEntity.EntityId + ", " + productionEntity.Name);
            // Only these two page names set an analytics source; for any other name the previous
            // value is left as it was.
            if(viewModel.DataHelper.CurrentPageName == "Category Page")
            {
              GetAnalytics().MediaOpenSourceScreen = "providerCategoryLatestScreen";
            }
            else if(viewModel.DataHelper.CurrentPageName == "Channel Page")
            {
              GetAnalytics().MediaOpenSourceScreen = "providerChannelLatestScreen";
            }
            VideoPlayerPageBase.OpenPlayerPage(productionEntity, this.ViewModel);
          }
          else
          {
            Logger.WriteToLogger("ProviderSubPage -> Productions selected for details: " + productionEntity.EntityId + ", " + productionEntity.Name);
            ProductionPage.OpenProductionPage(productionEntity);
          }
        }
        else
        {
          Logger.WriteToLogger("ProviderSubPage -> Production is missing or expired.");
        }

        // Clearing the selection lets the same production be tapped again.
        productionsList.SelectedIndex = -1;
      }
    }

    private void AllSeriesListSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var allSeriesList = sender as Microsoft.Phone.Controls.LongListSelector;
      if(allSeriesList == null)
      {
        throw new NullReferenceException("ProviderSubPage -> All series listbox is null");
      }

      // Clearing SelectedItem below raises this handler again with null, which the type check
      // turns into a no-op.
      var selectedSeriesEntity = allSeriesList.SelectedItem as SeriesEntity;
      if(selectedSeriesEntity != null)
      {
        Logger.WriteToLogger("ProviderSubPage -> Selected for details: " + selectedSeriesEntity.EntityId + ", " + selectedSeriesEntity.Name);
        SeriesPage.OpenSeriesPage(selectedSeriesEntity, true);
      }

      // Clearing the selection lets the same series be chosen again.
      allSeriesList.SelectedItem = null;
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);
      string title;
      // When Title is absent, the failure is logged and the view model keeps its current title.
      if(this.NavigationContext.QueryString.TryGetValue(TitleKey, out title))
      {
        this.ViewModel.Title = title;
      }
      else
      {
        Logger.WriteToLogger(this.GetType().Name + " -> OnNavigatedTo: Unable to get the title value from QueryString.");
      }

      if(this.NewInstance)
      {
        // Any entry in State is taken as a sign that the page is being restored, not opened for
        // the first time.
        if(this.State.Any())
        {
          this.ProductionsPivotControl.SelectedIndex = this.SelectedIndex;

          if(this.State.ContainsKey(AllSeriesLongListVerticalScrollOffsetKey))
          {
            // The cast needs the double that OnNavigatedFrom stored under this key.
            var verticalScrollOffset = (double)this.State[AllSeriesLongListVerticalScrollOffsetKey];
            // The offset is passed to the utility rather than set directly on the list.
            LongListSelectorViewUtils.SetLongListSelectorVerticalScrollOffsetOnLoadComplete(this.AllSeriesList, verticalScrollOffset);
          }

          this.ViewModel.LoadViewDataAfterTombStoning();
        }
        else
        {
          this.ViewModel.LoadViewData();
        }
      }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      this.SelectedIndex = this.ProductionsPivotControl.SelectedIndex;
      // The offset is saved every time the page is left, so a new instance can restore the list
      // position.
      this.State[AllSeriesLongListVerticalScrollOffsetKey] = this.AllSeriesList.GetVerticalScrollOffset();
      base.OnNavigatedFrom(e);
    }

  }
}
