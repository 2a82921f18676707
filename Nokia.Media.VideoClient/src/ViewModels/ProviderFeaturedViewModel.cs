/*
 * Loads a provider's featured productions for display. FetchProviderFeaturedProductions starts an
 * API request and turns on the global loading indicator. The callback turns the indicator off. It
 * then either publishes the first returned production list and the upper-cased provider name, or,
 * on error, shows the connection dialog and sets an error label. Each property setter raises a
 * change notification only when the value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.ViewModels
{
  public class ProviderFeaturedViewModel : ViewModelBase
  {
    public const string ProviderNameName = "ProviderName";
    public const string ProviderFeaturedProductionsListName = "ProviderFeaturedProductionsList";
    public const string ProviderFeaturedProductionsErrorMessageName = "ProviderFeaturedProductionsErrorMessage";

    private IApiClient api;
    private string providerFeaturedProductionsErrorMessage = string.Empty;

    private ObservableCollection<ProductionEntity> providerFeaturedProductionsList;
    private string providerName;

    public ObservableCollection<ProductionEntity> ProviderFeaturedProductionsList
    {
      get { return providerFeaturedProductionsList; }
      set
      {
        if (value != providerFeaturedProductionsList)
        {
          providerFeaturedProductionsList = value;
          NotifyPropertyChanged(ProviderFeaturedProductionsListName);
        }
      }
    }

    public string ProviderFeaturedProductionsErrorMessage
    {
      get { return providerFeaturedProductionsErrorMessage; }
      private set
      {
        if (providerFeaturedProductionsErrorMessage != value)
        {
          providerFeaturedProductionsErrorMessage = value;
          NotifyPropertyChanged(ProviderFeaturedProductionsErrorMessageName);
        }
      }
    }

    public string ProviderName
    {
      // Never returns null, so bindings show an empty title before data arrives.
      get { return providerName ?? string.Empty; }
      set
      {
        if (value != providerName)
        {
          providerName = value;
          NotifyPropertyChanged(ProviderNameName);
        }
      }
    }

    public ProviderFeaturedViewModel(IApiClient client)
    {
      this.api = client;
    }

    public void FetchProviderFeaturedProductions(string providerEntityId)
    {
      // The loading flag is set after the request is issued.
      this.api.GetProviderFeaturedProductions(providerEntityId, PopulateProviderFeaturedProductionsList);
      GlobalLoading.Instance.IsLoading = true;
    }

    private void PopulateProviderFeaturedProductionsList(EntityList<ProductionList> response, Exception error = null)
    {
      // Cleared first so the indicator goes off on every outcome.
      GlobalLoading.Instance.IsLoading = false;
      
      if (error == null)
      {
        // A null or empty response leaves the current list and name unchanged and shows no error.
        // Only the first list is used, and any further entries are ignored.
        if (response != null && response.Entities.Count != 0)
        {
          ProviderFeaturedProductionsList = response.Entities[0].Productions;
          ProviderName = response.Entities[0].ProductionListProvider.Name.ToUpper();
        }
      }
      else
      {
        // Goes through the base class, which shows the dialog only while its counter is zero.
        DisplayGeneralConnectionErrorDialog(error);
        // The success branch does not reset this label.
        ProviderFeaturedProductionsErrorMessage = ClientResources.GeneralFetchingErrorLabel;
      }
    }

    public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
    {
      // Nothing to do
    }

    public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
    {
      // Nothing to do
    }

    public override void Dispose()
    {
      // Nothing to do
    }
  }
}
