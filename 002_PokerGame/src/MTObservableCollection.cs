namespace PokerGame
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows.Threading;

    /// <summary>
    /// Represents a collection that is able to format changes in a multi-threaded context. It raises the <see cref="CollectionChanged"/> event whenever its state changes, 
    /// in the thread where the collection is bound.
    /// </summary>
    /// <typeparam name="T">Generic argument.</typeparam>
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// This replaces the base event so that OnCollectionChanged below can choose, for each
        /// subscriber, the thread it runs on.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Raises <see cref="CollectionChanged"/> event.
        /// </summary>
        /// <param name="e">The event argument.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var eh = CollectionChanged;
            if (eh != null)
            {
                // Each handler is dispatched separately because subscribers may belong to
                // different UI threads.
                var delegates = eh.GetInvocationList();

                foreach (NotifyCollectionChangedEventHandler handler in delegates)
                {
                    // Only handlers whose target is a DispatcherObject are marshalled. Other
                    // handlers, and those already on their own dispatcher thread, run
                    // synchronously on the caller's thread.
                    var dispatcherObject = handler.Target as DispatcherObject;
                    var dispatcher = dispatcherObject != null ? dispatcherObject.Dispatcher : null;

                    if (dispatcher != null && !dispatcher.CheckAccess()) 
                    {
                        // The handler is queued asynchronously at DataBind priority. By the time
                        // it runs, the collection may have changed again.
                        dispatcher.BeginInvoke((Action)(() => handler(this, e)), DispatcherPriority.DataBind);
                    }
                    else
                    {
                        handler(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all contents and raises a single Reset, not one notification per item. A null
        /// argument throws before anything is cleared.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            // Items is written directly so the base class raises no per-item events.
            Items.Clear();
            foreach (var item in collection)
            {
                Items.Add(item);
            }

            // Bindings to Count and the indexer hear of the new contents as well.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Raises a Reset without changing contents, so bound views re-read items whose own values
        /// changed.
        /// </summary>
        public void NotifyItemUpdate()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
