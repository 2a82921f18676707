/*
 * Backs the series page: it shows one series and that series' productions in a paged list fed by
 * an api data event. The static CreateReferenceToSeriesEntity must be called before construction,
 * so the constructor can take that series. Without it, PreLoadedData stays a new, empty
 * SeriesEntity. ListExhausted requests further production pages for PreLoadedData.EntityId.
 * ListUpdated turns the outcome into an error or no-content message. For tombstoning, the whole
 * entity is saved to page state and restored from it.
 */
namespace Nokia.Media.VideoClient.ViewModels
{
    using System;
    using System.Collections.Generic;
    using Nokia.Media.Video.MediaApi;
    using Nokia.Media.Video.MediaApi.Objects;
    using Nokia.Media.VideoClient.Common;
    using Nokia.Media.VideoClient.Models;
    using Nokia.Media.VideoClient.Models.PaginatedLists;
    using Nokia.Media.VideoClient.Resources.Localization;

    public class SeriesViewModel : ViewModelBase
    {
        private const string StoredSeriesEntityKey = "StoredSeriesEntity";

        /// <summary>
        /// Static, so every instance shares it and it stays set after use; a later instance picks
        /// up the same series unless CreateReferenceToSeriesEntity is called again.
        /// </summary>
        private static SeriesEntity seriesEntity;

        public const string SeriesProductionsErrorMessageName = "SeriesProductionsErrorMessage";

        public const string PreLoadedDataName = "PreLoadedData";

        public const string SeriesNameString = "SeriesName";

        private string seriesProductionsErrorMessage = string.Empty;

        private IApiClient api;

        private SeriesEntity preloadedData;

        public SeriesViewModel(IApiClient api)
        {
            this.api = api;
            this.preloadedData = new SeriesEntity();

            this.SeriesProductions = new PaginatedEntityList<ProductionEntity>(App.Settings.SeriesProductionsVirtualisedListPageSize, 3);
            this.SeriesProductions.ListExhausted += this.OnSeriesProductionsListExhausted;
            this.SeriesProductions.ListUpdated += this.OnSeriesProductionsListUpdated;
            this.api.SeriesProductionsDataAvailable += this.SeriesProductions.ReceivePageData;
            // Runs after the list is wired; when no reference has been set, PreLoadedData keeps
            // the empty SeriesEntity created above.
            this.AssignReferencedEntityToPreLoadedData();
        }

        public string SeriesName
        {
            get
            {
                // PreLoadedData.Name must be non-null, since ToUpper is called on it directly.
                return PreLoadedData.Name.ToUpper();
            }
        }

        public SeriesEntity PreLoadedData
        {
            get
            {
                return this.preloadedData;
            }

            private set
            {
                if (this.preloadedData != value)
                {
                    this.preloadedData = value;
                    // SeriesName is derived from PreLoadedData, so both notifications are raised
                    // together.
                    this.NotifyPropertyChanged(PreLoadedDataName);
                    this.NotifyPropertyChanged(SeriesNameString);
                }
            }
        }

        public PaginatedEntityList<ProductionEntity> SeriesProductions { get; private set; }

        public string SeriesProductionsErrorMessage
        {
            get
            {
                return this.seriesProductionsErrorMessage;
            }

            private set
            {
                if (this.seriesProductionsErrorMessage != value)
                {
                    this.seriesProductionsErrorMessage = value;
                    this.NotifyPropertyChanged(SeriesProductionsErrorMessageName);
                }
            }
        }

        public override void Dispose()
        {
            this.SeriesProductions.ListExhausted -= this.OnSeriesProductionsListExhausted;
            this.SeriesProductions.ListUpdated -= this.OnSeriesProductionsListUpdated;
            this.api.SeriesProductionsDataAvailable -= this.SeriesProductions.ReceivePageData;    
        }

        public static void CreateReferenceToSeriesEntity(ref SeriesEntity referencedSeriesEntity)
        {
            // Only the constructor reads this reference, so the call must come before the view
            // model is created.
            SeriesViewModel.seriesEntity = referencedSeriesEntity;
        }

        private void AssignReferencedEntityToPreLoadedData()
        {
            if (SeriesViewModel.seriesEntity != null)
            {
                this.PreLoadedData = SeriesViewModel.seriesEntity;
            }
        }

        private void OnSeriesProductionsListUpdated(object sender, PaginatedEntityList<ProductionEntity>.ListUpdatedEventArgs args)
        {
            GlobalLoading.Instance.IsLoading = false;

            if (args.UpdateException != null)
            {
                this.DisplayGeneralConnectionErrorDialog(args.UpdateException);

                // After a failure the message is shown only when nothing is loaded; for example,
                // if page 2 fails with 20 productions already listed, the message stays empty and
                // only the dialog reports the error.
                this.SeriesProductionsErrorMessage = this.SeriesProductions.Count == 0 ? ClientResources.GeneralFetchingErrorLabel : string.Empty;
            }
            else
            {
                // NewCount 0 shows the no-content label; any other count clears the message.
                this.SeriesProductionsErrorMessage = args.NewCount == 0 ? ClientResources.GeneralNoContentErrorLabel : string.Empty;
            }
        }

        private void OnSeriesProductionsListExhausted(object sender, PaginatedEntityList<ProductionEntity>.ListExhaustedEventArgs args)
        {
            this.FetchSeriesProductionsPage(args.Page, args.Size);
        }

        public void FetchSeriesProductionsPage(int page, int pageSize)
        {
            // Uses the EntityId current at call time, so after a state restore the restored series
            // is fetched.
            this.api.GetSeriesProductions(this.PreLoadedData.EntityId, page, pageSize);            
            GlobalLoading.Instance.IsLoading = true;
        }

        /// <summary>
        /// Restore state when navigated to
        /// </summary>
        /// <param name="state">Container where state is stored</param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, Object> state)
        {
            // Indexes the state directly, so the key must exist and hold a SeriesEntity; a missing
            // key throws KeyNotFoundException.
            this.PreLoadedData = (SeriesEntity)state[StoredSeriesEntityKey];
        }

        /// <summary>
        /// Save state when navigating away for tombstoning.
        /// </summary>
        /// <param name="state">Container where state is stored</param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, Object> state)
        {
            // The whole entity is stored, not just its id, so the restored page has the name and
            // id without a new request.
            state[StoredSeriesEntityKey] = this.PreLoadedData;
        }
    }
}
