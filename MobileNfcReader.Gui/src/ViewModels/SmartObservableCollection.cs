/*
 * An ObservableCollection that can add many items with one set of change notifications instead of
 * one per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MobileNfcReader.Gui.ViewModels
{
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        public SmartObservableCollection() : base()
        {

        }

        public SmartObservableCollection(IEnumerable<T> collection) : base(collection)
        {

        }

        public SmartObservableCollection(List<T> list) : base(list)
        {

        }

        public void AddRange(IEnumerable<T> range)
        {
            // Items go into the inner list directly, which raises nothing; the Count, indexer and
            // Reset notifications below then report the whole batch at once, even for an empty
            // range.
            foreach (var item in range)
            {
                this.Items.Add(item);
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<T> range)
        {
            // Clearing the inner list raises no event, so replacing the contents yields only the
            // single notification set from AddRange.
            this.Items.Clear();
            AddRange(range);
        }
    }
}
