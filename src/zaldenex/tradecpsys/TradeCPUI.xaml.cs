/*
 * Code-behind for a container control that only loads its XAML layout and adds no behaviour or
 * state.
 */
using VellaTro.dll;
using VellaTro.utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using zaldenex.crystal.cmpt;
using VellaTro.gdsyn.model;
using zaldenex.core;

namespace zaldenex.tradecpsys
{
    public partial class TradeCPUI : UserControl
    {
        public TradeCPUI()
        {
            InitializeComponent();
        }

    }
}
