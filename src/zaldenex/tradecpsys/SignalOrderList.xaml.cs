/*
 * Code-behind that only loads the control's XAML-defined layout; it adds no logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using VellaTro.gdsyn.model;

namespace zaldenex.tradecpsys
{
    public partial class SignalOrderList : UserControl
    {
        public SignalOrderList()
        {
            InitializeComponent();
        }
    }
}
