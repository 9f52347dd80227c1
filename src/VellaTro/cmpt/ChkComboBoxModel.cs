/*
 * Model of a multi-select (check box) combo box: the entries, bound as ComboBoxDataItems. Each
 * time an entry is checked or unchecked, getSelectedText is called, where the subclass applies the
 * selection and builds its text.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace VellaTro.cmpt
{
    public abstract class ChkComboBoxModel<T> where T : ComboBoxDataItem
    {
        public ChkComboBoxModel()
        {
            ComboBoxDataItems = new ObservableCollection<T>();
            ComboBoxDataItems.CollectionChanged += OnItemsChanged;
        }

        public ObservableCollection<T> ComboBoxDataItems { get; private set; }

        public abstract string getSelectedText();

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Clear gives a Reset without the old items, so the handler stays on them; the check
            // below keeps a removed item from reaching getSelectedText.
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    item.PropertyChanged -= OnItemPropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked" && ComboBoxDataItems.Contains(sender as T))
            {
                getSelectedText();
            }
        }
    }
}
