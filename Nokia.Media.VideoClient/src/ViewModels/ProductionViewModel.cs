using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;
using Nokia.Media.VideoClient.Common;
using Nokia.Media.VideoClient.Converters;
using Nokia.Media.VideoClient.Resources.Localization;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// Back-end subviewmodel for ProductionPage.
    /// </summary>
    public class ProductionViewModel : ViewModelBase
    {
        #region Constants

        public const string PreLoadedDataName = "PreLoadedData";
        public const string ProductionTitleName = "ProductionTitle";
        public const string ProductionInfoName = "ProductionInfo";
        public const string ProductionExpiryName = "ProductionExpiryInfo";

        public const string ProductionDetailsTitleVisibilityName = "ProductionDetailsTitleVisibility";
        public const string ProductionDurationInfoName = "ProductionDurationInfo";
        public const string ProductionReleaseDateInfoName = "ProductionReleaseDateInfo";

        public const string SeriesPageNavigationEnabledName = "SeriesPageNavigationEnabled";
        public const string SeriesInfoAvailableName = "SeriesInfoAvailable";

        public const string ReleaseDatePattern = "D";

        private const string StoredProductionEntityKey = "StoredProductionEntity";
        private const string StoredSeriesKey = "StoredSeries";
        private const string StoredProductionTitleKey = "StoredProductionTitle";
        private const string StoredProductionInfoKey = "StoredProductionInfo";
        private const string StoredProductionDurationInfoKey = "StoredProductionDurationInfo";
        private const string StoredProductionExpiryInfoKey = "StoredProductionExpiryInfo";
        private const string StoredProductionReleaseDateInfoKey = "StoredProductionReleaseDateInfo";
        private const string StoredSeriesNavigationEnabledKey = "StoredSeriesNavigationEnabled";
        private const string StoredSeriesInfoAvailableKey = "StoredSeriesInfoAvailable";

        #endregion

        #region Fields

        // Static for the purpose of the ctor only, to facilitate serialization
        private static ProductionEntity production;

        private string productionTitle = String.Empty;
        private string productionInfo = String.Empty;
        private string productionDurationInfo = String.Empty;
        private string productionExpiryInfo = String.Empty;
        private string productionReleaseDateInfo = String.Empty;
        /// <summary>
        /// Starts enabled so the series request goes ahead unless the navigation query turns it
        /// off.
        /// </summary>
        private bool seriesPageNavigationEnabled = true;
        private bool seriesInfoAvailable = false;
        private ProductionEntity preloadedData;

        #endregion

        #region Construction

        public ProductionViewModel(IApiClient apiClient)
        {
            // An empty entity stands in until real data is assigned, so bindings never see null.
            PreLoadedData = new ProductionEntity();
            api = apiClient;
            // A null client throws here. This subscription must be matched by the one removed in
            // Dispose.
            api.SeriesEntityDataAvailable += OnSeriesEntityDataAvailable;
        }

        #endregion

        #region Class-local References

        private IApiClient api;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the current series being displayed
        /// </summary>
        public SeriesEntity Series { get; private set; }

        /// <summary>
        /// Gets or sets _preLoadedData.
        /// </summary>
        public ProductionEntity PreLoadedData
        {
            get { return preloadedData; }

            private set
            {
                if (value != preloadedData)
                {
                    preloadedData = value;
                    NotifyPropertyChanged(PreLoadedDataName);
                }
            }
        }

        /// <summary>
        /// Gets or sets productionTitle
        /// </summary>
        public String ProductionTitle
        {
            get
            {
                // Stored as given and upper-cased on read, so the saved state keeps the text as
                // returned here.
                return this.productionTitle.ToUpper();
            }

            private set
            {
                if (this.productionTitle != value)
                {
                    this.productionTitle = value;
                    NotifyPropertyChanged(ProductionTitleName);
                }
            }
        }

        /// <summary>
        /// Gets or sets productionInfo
        /// </summary>
        public String ProductionInfo
        {
            get
            {
                return this.productionInfo;
            }

            private set
            {
                if (this.productionInfo != value)
                {
                    this.productionInfo = value;
                    NotifyPropertyChanged(ProductionInfoName);
                }
            }
        }

        /// <summary>
        /// Gets or sets productionExpiryInfo
        /// </summary>
        public String ProductionExpiryInfo
        {
            get
            {
                return this.productionExpiryInfo;
            }

            private set
            {
                if (this.productionExpiryInfo != value)
                {
                    this.productionExpiryInfo = value;
                    NotifyPropertyChanged(ProductionExpiryName);
                }
            }
        }

        /// <summary>
        /// Gets detailsTitleVisibility
        /// </summary>
        public Visibility ProductionDetailsTitleVisibility
        {
            get
            {
                if (String.IsNullOrEmpty(ProductionDurationInfo) && String.IsNullOrEmpty(ProductionReleaseDateInfo))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the information about the duration of the production
        /// </summary>
        public String ProductionDurationInfo
        {
            get
            {
                return this.productionDurationInfo;
            }

            private set
            {
                if (this.productionDurationInfo != value)
                {
                    this.productionDurationInfo = value;
                    // The visibility depends on this value, so its change is raised as well.
                    NotifyPropertyChanged(ProductionDetailsTitleVisibilityName);
                    NotifyPropertyChanged(ProductionDurationInfoName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the information about the date of the production
        /// </summary>
        public String ProductionReleaseDateInfo
        {
            get
            {
                return this.productionReleaseDateInfo;
            }

            private set
            {
                if (this.productionReleaseDateInfo != value)
                {
                    this.productionReleaseDateInfo = value;
                    NotifyPropertyChanged(ProductionDetailsTitleVisibilityName);
                    NotifyPropertyChanged(ProductionReleaseDateInfoName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether _seriesPageNavigationEnabled.
        /// </summary>
        public bool SeriesPageNavigationEnabled
        {
            get
            {
                return this.seriesPageNavigationEnabled;
            }

            private set
            {
                if (this.seriesPageNavigationEnabled != value)
                {
                    this.seriesPageNavigationEnabled = value;
                    NotifyPropertyChanged(SeriesPageNavigationEnabledName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether series information is available.
        /// </summary>
        public bool SeriesInfoAvailable
        {
            get
            {
                return this.seriesInfoAvailable;
            }

            private set
            {
                if (this.seriesInfoAvailable != value)
                {
                    this.seriesInfoAvailable = value;
                    NotifyPropertyChanged(SeriesInfoAvailableName);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Allows us to pass the loaded production info into the view model
        /// when constructed, which is required for serialization.
        /// </summary>
        public static void CreateReferenceToProduction(ref ProductionEntity referencedProduction)
        {
            production = referencedProduction;
        }

        /// <summary>
        /// Has to be done after the view model is constructed due to object reference variable possibly being null prior to that
        /// </summary>
        public void AssignReferencedEntityToPreLoadedData()
        {
            if (production != null)
            {
                // ParseNavigationQueryString must run before this so a disabled flag stops the
                // series request. An empty series id also disables navigation.
                if (SeriesPageNavigationEnabled && production.ProductionSeries.EntityId != String.Empty)
                {
                    // The loading flag is counted, so a response that arrives at once and lowers
                    // it first still leaves it as it was once the flag is raised here.
                    api.GetSeriesEntity(production.ProductionSeries.EntityId);
                    GlobalLoading.Instance.IsLoading = true;
                }
                else
                {
                    SeriesPageNavigationEnabled = false;
                }

                // Must come before RefreshProperties, which reads PreLoadedData.
                PreLoadedData = production;
            }
        }

        /// <summary>
        /// Calculates the production info at construction time, these will not change afterwards
        /// </summary>
        public void RefreshProperties()
        {
            if (PreLoadedData.Duration.HasValue)
            {
                DurationConverter durationConverter = new DurationConverter();
                // The converter's type, parameter and culture arguments are passed as null.
                string durationString = (string)durationConverter.Convert(PreLoadedData.Duration, null, null, null);
                ProductionDurationInfo = String.Format(ClientResources.ProductionPageDurationLabel, durationString);
            }
            else
            {
                // Null rather than empty; the visibility check treats both alike.
                ProductionDurationInfo = null;
            }

            if (PreLoadedData.ReleaseDate.HasValue)
            {
                // "D" is the long date pattern in the UI culture, such as a full weekday and month
                // name.
                string releaseDateString = PreLoadedData.ReleaseDate.Value.ToString(ReleaseDatePattern, Thread.CurrentThread.CurrentUICulture);
                ProductionReleaseDateInfo = String.Format(ClientResources.ProductionPageAiredOnLabel, releaseDateString);
            }
            else
            {
                ProductionReleaseDateInfo = null;
            }

            // Episodes in a series show the series name; standalone productions show their own
            // name.
            ProductionTitle = String.IsNullOrEmpty(PreLoadedData.ProductionSeries.EntityId) ? PreLoadedData.Name : PreLoadedData.ProductionSeries.Name;
            ProductionInfo = this.GetProductionInfoString(PreLoadedData);

            var converter = new LifetimeConverter();
            ProductionExpiryInfo = converter.Convert(PreLoadedData.ExpiryDate, null, null, null) as String;
        }

        /// <summary>
        /// Parse the production query string received from the page
        /// </summary>
        /// <param name="navigationParameters">
        /// Dictionary of string
        /// </param>
        public void ParseNavigationQueryString(IDictionary<string, string> navigationParameters)
        {
            if (navigationParameters.ContainsKey(SeriesPageNavigationEnabledName))
            {
                SeriesPageNavigationEnabled = Convert.ToBoolean(navigationParameters[SeriesPageNavigationEnabledName]);
            }
        }

        /// <summary>
        /// Handler for the series entity response from model.
        /// </summary>
        /// <param name="response">
        /// The SeriesEntity returned.
        /// </param>
        /// <param name="error">
        /// Exception that was possibly returned.
        /// </param>
        private void OnSeriesEntityDataAvailable(SeriesEntity response, Exception error = null)
        {
            // Cleared first so a failed response still ends the loading indicator.
            GlobalLoading.Instance.IsLoading = false;

            // On error the series stays unset and SeriesInfoAvailable stays false.
            if (error == null &&
                response != null)
            {
                this.Series = response;
                SeriesInfoAvailable = true;
            }
        }

        /// <summary>
        /// Calculates the production info at construction time, these will not change afterwards
        /// </summary>
        /// <param name="production">The production being viewed</param>
        /// <returns>
        /// A string containing the production information to be displayed
        /// </returns>
        private string GetProductionInfoString(ProductionEntity production)
        {
            StringBuilder productionInfo = new StringBuilder();

            DurationConverter converter = new DurationConverter();

            if (!String.IsNullOrEmpty(production.ProductionSeason.EntityId))
            {
                productionInfo.Append(production.ProductionSeason.Name);
            }

            // Zero or a negative sequence means there is no episode number to show.
            if (production.EpisodeSequence > 0)
            {
                // The delimiter goes only between parts, never first or doubled. With season "S1",
                // episode 3 and a duration this gives season, delimiter, episode, delimiter,
                // duration.
                if (productionInfo.ToString() != String.Empty && !productionInfo.ToString().EndsWith(ClientResources.GeneralListDelimiter))
                {
                    productionInfo.Append(ClientResources.GeneralListDelimiter);
                }

                productionInfo.Append(string.Format(ClientResources.GeneralProductionLabel, production.EpisodeSequence));
            }

            if (production.Duration != null)
            {
                if (productionInfo.ToString() != String.Empty && !productionInfo.ToString().EndsWith(ClientResources.GeneralListDelimiter))
                {
                    productionInfo.Append(ClientResources.GeneralListDelimiter);
                }

                productionInfo.Append((string)converter.Convert(production.Duration, null, null, null));
            }

            return productionInfo.ToString();
        }
        #endregion

        #region ViewModelBase Methods

        /// <summary>
        /// Disposes any necessary objects
        /// </summary>
        public override void Dispose()
        {
            // Without this the client would keep this view model alive and still call it.
            this.api.SeriesEntityDataAvailable -= OnSeriesEntityDataAvailable;
        }

        /// <summary>
        /// This method will occur as a view model is navigated to
        /// </summary>
        /// <param name="state">
        /// This dictionary provides previously stored values
        /// </param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
            if (state.ContainsKey(StoredProductionEntityKey))
            {
                // The restored title and info are read back as saved, not rebuilt from this
                // entity.
                PreLoadedData = (ProductionEntity)state[StoredProductionEntityKey];
            }

            if (state.ContainsKey(StoredSeriesKey))
            {
                Series = (SeriesEntity)state[StoredSeriesKey];
            }

            if (state.ContainsKey(StoredProductionTitleKey))
            {
                // The saved title was already upper-cased by the getter, so it comes back the
                // same.
                ProductionTitle = (string)state[StoredProductionTitleKey];
            }

            if (state.ContainsKey(StoredProductionInfoKey))
            {
                ProductionInfo = (string)state[StoredProductionInfoKey];
            }

            if (state.ContainsKey(StoredProductionDurationInfoKey))
            {
                ProductionDurationInfo = (string)state[StoredProductionDurationInfoKey];
            }

            if (state.ContainsKey(StoredProductionReleaseDateInfoKey))
            {
                ProductionReleaseDateInfo = (string)state[StoredProductionReleaseDateInfoKey];
            }

            if (state.ContainsKey(StoredSeriesNavigationEnabledKey))
            {
                SeriesPageNavigationEnabled = (bool)state[StoredSeriesNavigationEnabledKey];
            }

            if (state.ContainsKey(StoredSeriesInfoAvailableKey))
            {
                SeriesInfoAvailable = (bool)state[StoredSeriesInfoAvailableKey];
            }

            if (state.ContainsKey(StoredProductionExpiryInfoKey))
            {
                ProductionExpiryInfo = (string)state[StoredProductionExpiryInfoKey];
            }
        }

        /// <summary>
        /// This method will occur before the view model is navigated away from.
        /// </summary>
        /// <param name="state">
        /// values to be stored from state
        /// </param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
            state[StoredProductionEntityKey] = PreLoadedData;
            state[StoredSeriesKey] = Series;
            state[StoredProductionTitleKey] = ProductionTitle;
            state[StoredProductionInfoKey] = ProductionInfo;
            state[StoredProductionDurationInfoKey] = ProductionDurationInfo;
            state[StoredProductionReleaseDateInfoKey] = ProductionReleaseDateInfo;
            state[StoredSeriesNavigationEnabledKey] = SeriesPageNavigationEnabled;
            state[StoredSeriesInfoAvailableKey] = SeriesInfoAvailable;
            state[StoredProductionExpiryInfoKey] = ProductionExpiryInfo;
        }

        #endregion
    }
}
