// Stand-in for the maker's Obrotro.Console.CommonControls library (Console Common Controls): observable collection with bulk add.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Obrotro.Console.CommonControls
{
    public class ObrotroObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Adds all <paramref name="items"/> and reports the change once (as a reset).
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            this.CheckReentrancy();
            bool added = false;
            foreach (var item in items)
            {
                this.Items.Add(item);
                added = true;
            }

            if (!added)
            {
                return;
            }

            this.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            this.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
