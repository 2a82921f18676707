/*
 * Presents a server-paged collection of entities as a read-only list of known total length,
 * keeping only a window of pages in memory. Reading through the indexer maps an index to a
 * zero-based page and returns the item if that page is cached, or default(T) if not. A missing
 * page and its two neighbours are announced through ListExhausted. Responses come back through
 * UpdateList (also exposed as ReceivePageData), which checks the page size, adopts the reported
 * total, caches the page, drops far pages and raises CollectionChanged and ListUpdated. Both paths
 * share pages and requestedPages, so a page that is pending or cached is never announced again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Nokia.Media.Video.MediaApi;
using Nokia.Media.Video.MediaApi.Objects;

namespace Nokia.Media.VideoClient.Models.PaginatedLists
{
    public class PaginatedEntityList<T> : IList<T>, INotifyCollectionChanged where T : Entity
    {
        #region Fields (6)

        private const int DefaultPage = 20;
        private const int DefaultMargin = 3;
        private const int MinimumMargin = 1;

        /// <summary>
        /// Cached pages keyed by zero-based page number; Purge keeps only those within marginSize
        /// of the most recently received page.
        /// </summary>
        private Dictionary<int, ObservableCollection<T>> pages;
        /// <summary>
        /// Pages announced through ListExhausted whose response has not arrived; Clear and a null
        /// response empty it so they can be announced again.
        /// </summary>
        private List<int> requestedPages;

        /// <summary>
        /// A totalSize of -1 means no response has set a total yet, and Count then reports 0.
        /// </summary>
        private int pageSize, marginSize, totalSize = -1;
        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// A non-positive page falls back to 20, but a non-positive margin falls back to 1 rather
        /// than the default of 3.
        /// </summary>
        public PaginatedEntityList(int page = DefaultPage, int margin = DefaultMargin)
        {
            // Hands UpdateList out as a delegate so a data source can deliver responses without
            // referencing the list's method directly.
            ReceivePageData = UpdateList;

            pages = new Dictionary<int, ObservableCollection<T>>();
            requestedPages = new List<int>();

            pageSize = page > 0 ? page : DefaultPage;
            marginSize = margin > 0 ? margin : MinimumMargin;
        }

        #endregion Constructors

        #region ReceiveData

        public ReceiveData<T> ReceivePageData { get; private set; }

        public void UpdateList(EntityList<T> response, Exception error = null)
        {
            // A null response leaves the cache untouched, forgets pending requests and reports
            // NewCount 0 together with error.
            if (response == null)
            {
                requestedPages.Clear();

                if (ListUpdated != null)
                    ListUpdated(this, new ListUpdatedEventArgs(0, error));

                return;
            }

            // Page mapping below divides by pageSize, so a response paged differently would land
            // items at wrong indices.
            if (response.PagingInfo.ItemsPerPage != pageSize)
                throw new PageSizeMismatchException("Page size of response doesn't match known page size");

            if (response.Entities.Count > pageSize)
                throw new PageSizeExceededException("Size of response exceeds known page size");

            // The first response after construction or Clear always differs from -1, so listeners
            // get a Reset before any Replace.
            if(response.PagingInfo.Total != totalSize)
            {
                totalSize = response.PagingInfo.Total;

                NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            // Integer division: with pageSize 20, StartIndex 40 gives page 2.
            var page = response.PagingInfo.StartIndex / pageSize;

            Received(page);

            // Purge runs before caching, but the received page is inside its own margin, so it is
            // kept.
            Purge(page);

            // A page already cached is left as it was; otherwise each item raises a Replace at its
            // absolute index, replacing the default(T) the indexer returned there.
            if (!pages.ContainsKey(page))
            {
                pages.Add(page, response.Entities);

                for(int i = 0; i < response.Entities.Count; i++)
                    NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, response.Entities[i], null, response.PagingInfo.StartIndex + i));
            }

            if(ListUpdated != null)
                ListUpdated(this, new ListUpdatedEventArgs(response.PagingInfo.Total, error));
        }

        #endregion ReceiveData

        /// <summary>
        /// Reading through the indexer can also request neighbouring pages, and yields default(T)
        /// if the page is not cached.
        /// </summary>
        public void RefreshListItem(int index)
        {
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, this[index], this[index], index));
        }

        #region IList
        #region Properties (8)

        public bool IsFixedSize
        {
            get { return true; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int Count
        {
            get { return totalSize >= 0 ? totalSize : 0; }
        }

        public int PageSize
        {
            get { return pageSize; }
        }

        public void Clear()
        {
            // Returns to the unknown-total state, so Count is 0 until the next response.
            totalSize = -1;

            requestedPages.Clear();
            pages.Clear();

            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Searches cached pages only; an item on an evicted or unfetched page is reported absent.
        /// </summary>
        public bool Contains(T value)
        {
            foreach(var page in pages)
                if(page.Value.Contains(value))
                    return true;

            return false;
        }

        /// <summary>
        /// Absolute index is page number times pageSize plus position: page 2, position 5, pageSize
        /// 20 gives 45.
        /// </summary>
        public int IndexOf(T item)
        {
            foreach (var page in pages)
                if (page.Value.Contains(item))
                    return page.Key * pageSize + page.Value.IndexOf(item);

            return -1;
        }

        public event EventHandler<ListExhaustedEventArgs> ListExhausted;

        public T this[int index]
        {
            get
            {
                // Count is the server total, so indices past the cached pages are still valid.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException();

                int page = index / pageSize;
                // Prefetches neighbours; Request ignores page numbers outside 0 to the last page.
                Request(page - 1);
                Request(page + 1);

                if (pages.ContainsKey(page))
                {
                    // With pageSize 20, index 45 reads page 2 at position 5.
                    int pageIndex = index % pageSize;

                    return pages[page][pageIndex];
                }
                else
                {
                    // The caller gets default(T) until UpdateList delivers this page and raises a
                    // Replace for the slot.
                    Request(page);

                    return default(T);
                }
            }

            set
            {
                throw new NotSupportedException();
            }
        }

        public event EventHandler<ListUpdatedEventArgs> ListUpdated;


        #endregion Properties

        #region Methods (12)

        // Public Methods (2) 

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        // Private Methods (10) 

        private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if(CollectionChanged != null)
                CollectionChanged(this, e);
        }

        private void Request(int page)
        {
            // Last zero-based page: Count 45, PageSize 20 gives 2; Count 40 gives 1; Count 0 gives
            // -1, so nothing is requested before a total is known.
            var lastPage = Count / PageSize - (Count % PageSize > 0 ? 0 : 1);

            // Without a ListExhausted subscriber the page is not marked pending, so it can be
            // requested once a handler is attached.
            if (page < 0 || page > lastPage || ListExhausted == null || requestedPages.Contains(page) || pages.ContainsKey(page))
                return;

            // Marked before raising so that a handler answering synchronously through UpdateList
            // can clear the mark in Received.
            requestedPages.Add(page);

            if(ListExhausted != null)
                ListExhausted(this, new ListExhaustedEventArgs(page, PageSize));
        }

        private void Received(int page)
        {
            if (requestedPages.Contains(page))
                requestedPages.Remove(page);
        }

        private void Purge(int keepingPage)
        {
            // Keys are copied first because removing from the dictionary while enumerating it
            // would throw.
            var removalList = new List<int>();

            foreach (var page in pages.Keys)
                removalList.Add(page);

            // Keeps pages from keepingPage minus margin to plus margin: page 5 with margin 3 keeps
            // 2 to 8.
            for(int i = keepingPage - marginSize; i <= keepingPage + marginSize; i++)
                if(removalList.Contains(i))
                    removalList.Remove(i);

            foreach (var page in removalList)
                pages.Remove(page);
        }

        #endregion Methods
        #endregion IList

        #region Missing ILists

        public void Add(T value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, T value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(T value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
        #endregion Missing IList

        #region Unused IList

        public void CopyTo(T[] array, int index)
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { throw new NotImplementedException(); }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            throw new NotImplementedException();
        }
        #endregion Unused IList

        /// <summary>
        /// NewCount carries the server total, or 0 when UpdateList got a null response.
        /// </summary>
        public class ListUpdatedEventArgs : EventArgs
        {
            #region Constructors (1)

            public ListUpdatedEventArgs(int newCount, Exception updateException)
            {
                NewCount = newCount;

                UpdateException = updateException;
            }

            #endregion Constructors

            #region Properties (2)
            public int NewCount { get; private set; }

            public Exception UpdateException { get; private set; }

            #endregion Properties
        }

        /// <summary>
        /// Page is zero-based and Size is the page size, so the wanted items start at Page times
        /// Size.
        /// </summary>
        public class ListExhaustedEventArgs : EventArgs
        {
            #region Constructors (1) 

            public ListExhaustedEventArgs(int page, int size)
            {
                Page = page;
                Size = size;
            }

            #endregion Constructors 

            #region Properties (2)
            public int Page { get; private set; }
            public int Size { get; private set; }
            #endregion Properties
        }

        /// <summary>
        /// Thrown by UpdateList when a response's ItemsPerPage differs from the list's page size.
        /// </summary>
        public class PageSizeMismatchException : Exception
        {
            #region Constructors (3)

            public PageSizeMismatchException()
                : base()
            {

            }

            public PageSizeMismatchException(string message)
                : base(message)
            {

            }

            public PageSizeMismatchException(string message, Exception inner)
                : base(message, inner)
            {

            }

            #endregion
        }

        /// <summary>
        /// Thrown by UpdateList when a response holds more entities than the page size.
        /// </summary>
        public class PageSizeExceededException : Exception
        {
            #region Constructors (3)

            public PageSizeExceededException()
                : base()
            {

            }

            public PageSizeExceededException(string message)
                : base(message)
            {

            }

            public PageSizeExceededException(string message, Exception inner)
                : base(message, inner)
            {

            }

            #endregion
        }

        public class TotalSizeMismatchException : Exception
        {
            #region Constructors (3)

            public TotalSizeMismatchException()
                : base()
            {

            }

            public TotalSizeMismatchException(string message)
                : base(message)
            {

            }

            public TotalSizeMismatchException(string message, Exception inner)
                : base(message, inner)
            {

            }

            #endregion
        }
    }
}
