/*
 * Code-behind that only loads the panel's XAML-defined layout and holds no state or behaviour of
 * its own.
 */
using VellaTro.gdsyn.model;
using zaldenex.crystal.cmpt;
using System.Windows;
using System.Windows.Controls;

namespace zaldenex.tradecpsys
{
    public partial class SignalPositionPanel : UserControl
    {
        public SignalPositionPanel()
        {
            InitializeComponent();
        }
    }
}
