using System;
using System.Collections.ObjectModel;

namespace XDCCManager.Model {
    /// <summary>
    /// An ObservableCollection kept in ascending order: an added item goes after every item that
    /// does not sort after it, and the Add event gives that index. Clear raises one Remove per
    /// item, last first, so that the view over the packs takes each pack out, and then the Reset
    /// of ObservableCollection, on which the view drops the rest, such as added files.
    /// </summary>
    public class SortedObservableCollection<T> : ObservableCollection<T> where T : IComparable<T> {

        protected override void InsertItem(int index, T item) {
            index = this.Count;
            while (index > 0 && this[index - 1].CompareTo(item) > 0) {
                --index;
            }
            base.InsertItem(index, item);
        }

        protected override void ClearItems() {
            while (this.Count > 0) {
                this.RemoveAt(this.Count - 1);
            }
            base.ClearItems();
        }
    }
}
