/*
 * An entry of a multi-select (check box) combo box: only the checked state, which notifies
 * bindings and the owning ChkComboBoxModel when it changes. Subclasses add the text shown.
 */
using System.ComponentModel;

namespace VellaTro.cmpt
{
    public class ComboBoxDataItem : INotifyPropertyChanged
    {
        private bool m_isChecked = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChecked
        {
            get { return m_isChecked; }
            set
            {
                if (m_isChecked != value)
                {
                    m_isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
                }
            }
        }
    }
}
