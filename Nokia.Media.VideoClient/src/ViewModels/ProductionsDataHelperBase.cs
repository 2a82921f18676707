/*
 * Common base for helpers that load a provider's productions and series page by page. Subclasses
 * implement the two fetch methods and report results through the protected On methods, which
 * forward the response and any error to subscribers of the matching event.
 */
using System;
using System.Runtime.Serialization;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.ViewModels
{
  /// <summary>
  /// Serialized by data contract under this fixed name.
  /// </summary>
  [DataContract(Name = "ProductionsDataHelperBase")]
  public abstract class ProductionsDataHelperBase : IProductionsDataHelper
  {
    public IApiClient ApiClient { get; set; }
    public string CurrentPageName { get; set; }
    public ProviderEntity ProviderEntity { get; private set; }

    public ProductionsDataHelperBase(ProviderEntity providerEntity)
    {
      ProviderEntity = providerEntity;
    }

    public event ReceiveData<ProductionEntity> ProductionDataAvailable;
    public event ReceiveData<SeriesEntity> SeriesDataAvailable;

    protected virtual void OnProductionsDataAvailable(
      EntityList<ProductionEntity> response, Exception error = null )
    {
      // Raising is skipped when nothing is subscribed.
      if (ProductionDataAvailable != null)
      {
        ProductionDataAvailable(response, error);
      }
    }

    protected virtual void OnAllSeriesDataAvailable(
      EntityList<SeriesEntity> response, Exception error = null )
    {
      if (SeriesDataAvailable != null)
      {
        SeriesDataAvailable(response, error);
      }
    }

    public abstract void FetchProductions(int pageIndex, int pageSize);
    /// <summary>
    /// Takes only a page size, unlike FetchProductions, which also takes a page index.
    /// </summary>
    public abstract void FetchAllSeries(int pageSize);
  }
}
