/*
 * An ObservableCollection whose change notifications reach each subscriber on that subscriber's
 * own UI thread. OnCollectionChanged walks the handler list; a handler whose target is a
 * DispatcherObject owned by another thread is queued on that object's dispatcher, and any other
 * handler runs at once on the caller's thread. ReplaceRange and NotifyItemUpdate both end in a
 * single Reset notification through that path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Threading;

namespace PokerGame
{
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Overriding the event gives this class its own handler list, which OnCollectionChanged
        /// reads; the base class's notification code is not called.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handler = CollectionChanged;

            if (handler != null)
            {
                foreach (NotifyCollectionChangedEventHandler targetHandler in handler.GetInvocationList())
                {
                    var dispatcherObject = targetHandler.Target as DispatcherObject;

                    var dispatcher = dispatcherObject?.Dispatcher;

                    if (dispatcher != null && !dispatcher.CheckAccess())
                    {
                        // BeginInvoke queues the call and returns, so these handlers run after
                        // this method has finished.
                        dispatcher.BeginInvoke(new Action(() => targetHandler(this, e)), DispatcherPriority.DataBind);
                    }
                    else
                    {
                        targetHandler(this, e);
                    }
                }
            }
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            // Filling Items directly raises no per-item events, so one Reset follows instead of
            // one Add per element.
            Items.Clear();

            foreach (T i in collection)
                Items.Add(i);

            // Bindings to Count and the indexer hear of the new contents as well.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Useful when a property of an item has been modified. Basically it will fire the OnCollectionChanged to Reset
        /// </summary>
        public void NotifyItemUpdate()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
