/*
 * Batches change notices for an ObservableCollection. A single flag makes the overridden
 * OnCollectionChanged drop every CollectionChanged event, and resuming can raise one Reset in
 * their place. AddRange and ClearAndAddRange suspend, insert through InsertItem and always resume
 * with a Reset, so a bound view refreshes once rather than once per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Utilities.Performance
{
    public class SpeedObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// This is one flag, not a count, so a nested suspend and resume pair ends the outer
        /// suspension too. For example, AddRange called while a caller has suspended turns notices
        /// back on when it returns.
        /// </summary>
        private bool _suspendCollectionChangeNotification;

        public SpeedObservableCollection()
        {
            _suspendCollectionChangeNotification = false;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspendCollectionChangeNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        public void SuspendCollectionChangeNotification()
        {
            _suspendCollectionChangeNotification = true;
        }

        public void ResumeCollectionChangeNotification(bool fireCollectionChanged = false)
        {
            _suspendCollectionChangeNotification = false;

            if (fireCollectionChanged)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            SuspendCollectionChangeNotification();

            try
            {
                foreach (var i in items)
                {
                    // Using Count as the index appends the item. Only CollectionChanged is
                    // suppressed; the PropertyChanged notices for Count and the indexer still fire
                    // for each item.
                    InsertItem(Count, i);
                }
            }
            finally
            {
                ResumeCollectionChangeNotification(fireCollectionChanged: true);
            }
        }

        public void ClearAndAddRange(IEnumerable<T> items)
        {
            SuspendCollectionChangeNotification();
            Clear();

            try
            {
                foreach (var i in items)
                {
                    InsertItem(Count, i);
                }
            }
            finally
            {
                ResumeCollectionChangeNotification(fireCollectionChanged: true);
            }
        }
    }
}
