/*
 * Base of the rows shown in a TreeView: the depth of the row (Level, 0 for a top row), its child
 * rows, and property change notification through Set.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace zaldenex.core
{
    public abstract class TreeNodeBase<T> : INotifyPropertyChanged where T : TreeNodeBase<T>
    {
        private int _level = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Level
        {
            get { return _level; }
            set { Set(ref _level, value); }
        }

        public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

        /// <summary>
        /// Stores value and notifies; returns false (and does nothing) when the value is unchanged.
        /// </summary>
        protected bool Set<TV>(ref TV field, TV value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<TV>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
