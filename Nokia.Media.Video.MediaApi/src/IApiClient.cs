/*
 * Declares the client's catalogue queries over productions, providers, series, channels, search
 * and client versions. Most queries hand their results to a delegate passed with the call:
 * ReceiveData for a page of entities, ReceiveEntityData for one entity, and ReceiveObjectData for
 * other types. Five queries take no delegate and report instead through a matching event, so
 * callers subscribe to that event to see their results.
 */
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.Video.MediaApi.Versioning;

namespace Nokia.Media.Video.MediaApi
{
    public interface IApiClient
    {
        void GetProductionEntity(string productionId, ReceiveEntityData<ProductionEntity> onFeaturedProductionDataFetched);

        /// <summary>
        /// Paired with ProvidersDataAvailable: the requested page arrives through that event, not
        /// through a callback.
        /// </summary>
        void GetProviders(int pageNumber, int pageSize);
        event ReceiveData<ProviderEntity> ProvidersDataAvailable;

        void GetProviderEntity(string providerEntityId, ReceiveEntityData<ProviderEntity> requestCallback);

        /// <summary>
        /// Featured results are an EntityList of ProductionList groups, so they come through the
        /// object callback rather than ReceiveData.
        /// </summary>
        void GetTerritoryFeaturedProductions(ReceiveObjectData<EntityList<ProductionList>> requestCallback);

        void GetProviderProductions(string providerEntityId, int pageNumber, int pageSize, ReceiveData<ProductionEntity> onProviderProductionsDataAvailable);

        void GetProviderFeaturedProductions(string providerEntityId, ReceiveObjectData<EntityList<ProductionList>> onProviderFeaturedProductionsDataAvailable);

        void GetProviderCategoryProductions(string providerEntityId, string genre, int pageNumber, int pageSize, ReceiveData<ProductionEntity> requestCallback);

        void GetChannelProductions(string channelEntityId, int pageNumber, int pageSize, ReceiveData<ProductionEntity> requestCallback);


        /// <summary>
        /// searchEntityId is optional and defaults to null; results arrive through
        /// SearchProductionsDataAvailable.
        /// </summary>
        void GetSearchProductions(string searchProductionString, int pageNumber, int pageSize, string searchEntityId = null);
        event ReceiveData<ProductionEntity> SearchProductionsDataAvailable;


        void GetSearchSeries(string searchSeriesString, int pageNumber, int pageSize, string searchEntityId = null);
        event ReceiveData<SeriesEntity> SearchSeriesDataAvailable;

        /// <summary>
        /// Like the other GetAll…Series methods, this takes a page size but no page number.
        /// </summary>
        void GetAllGenreSeries(string providerEntityId, string genre, int pageSize, ReceiveData<SeriesEntity> requestCallback);

        void GetSeriesProductions(string seriesEntityId, int pageNumber, int pageSize);
        event ReceiveData<ProductionEntity> SeriesProductionsDataAvailable;

        void GetSeriesEntity(string seriesEntityId);
        event ReceiveEntityData<SeriesEntity> SeriesEntityDataAvailable;

        void GetAllProviderSeries(string providerEntityId, int pageSize, ReceiveData<SeriesEntity> requestCallback);
    
        void GetProductAnonymously(string productionEntityId, ReceiveObjectData<AcquireProductAnonymously> onAnonymouslyAcquiredProductAvailable);

        void GetClientVersions(string clientId, string currentVersion, ReceiveObjectData<ClientVersions> onClientVersionsAvailable);

        void GetAllChannelSeries(string channelId, int pageSize, ReceiveData<SeriesEntity> onChannelSeriesAvailable);
    }
}
