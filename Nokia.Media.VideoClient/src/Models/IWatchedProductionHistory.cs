using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Nokia.Media.VideoClient.Models
{
    /// <summary>
    /// Defines the structure of the watched production history.
    /// </summary>
    public interface IWatchedProductionHistory : IList<WatchedProductionEntity>, INotifyPropertyChanged, INotifyCollectionChanged, IDisposable
    {
        /// <summary>
        /// Gets the size of the history.
        /// </summary>
        /// <value>The size of the history.</value>
        int Size { get; }
    }
}
