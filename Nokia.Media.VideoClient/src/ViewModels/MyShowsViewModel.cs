using System.Collections.Generic;
using Nokia.Media.VideoClient.Models;

namespace Nokia.Media.VideoClient.ViewModels
{
    /// <summary>
    /// Back-end subview model for myShows history view page.
    /// </summary>
    public class MyShowsViewModel : ViewModelBase
    {
        /// <summary>
        /// The history is kept as handed in and never copied or saved to page state.
        /// </summary>
        private IWatchedProductionHistory preloadedData;

        public MyShowsViewModel(IWatchedProductionHistory watchedProductionHistory)
        {
            // Null is not checked; the property then returns null.
            preloadedData = watchedProductionHistory;
        }

        public IWatchedProductionHistory WatchedProductionHistory
        {
            get
            {
                return preloadedData;
            }
        }

        #region ViewModelBase Methods

        /// <summary>
        /// Disposes any necessary objects
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// This method will occur as a view model is navigated to
        /// </summary>
        /// <param name="state">
        /// This dictionary provides previously stored values
        /// </param>
        public override void RestoreStateWhenNavigatedTo(IDictionary<string, object> state)
        {
        }

        /// <summary>
        /// This method will occur before the view model is navigated away from.
        /// </summary>
        /// <param name="state">
        /// values to be stored from state
        /// </param>
        public override void SaveStateWhenNavigatingFrom(IDictionary<string, object> state)
        {
        }

        #endregion
    }
}
