/*
 * Stacks a grid instance table, two condition algorithm tables and a read-only running-order grid
 * in four equal rows. Init must be called after construction: it initialises each table and binds
 * the order grid.
 */
using System.Windows;
using System.Windows.Controls;
using VellaTro.utility;
using VellaTro.dll;
using System.Windows.Threading;
using zaldenex.core;
using zaldenex.ui_algo.grid_a;
using zaldenex.ui_algo;
using System.Windows.Media.Animation;
using zaldenex.ui_algo.grid_object;
using VellaTro.tdcore;
using zaldenex.ui_algo.grid_panel;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// StrategyMainPanel.xaml 的交互逻辑
    /// </summary>
    public partial class StrategyMainPanel : UserControl
    {
        public StrategyMainPanel()
        {
            InitializeComponent();
        }

        public void Init()
        {
            GridATable.Init();
            DualTAlgoTable.Init();
            CondAlgoTable.Init();
            // The order grid is given the manager's own list object, so no copy is made here.
            AlgoOrderTable.ItemsSource = StrategyManager.Current.RunningOrderList;
        }
    }
}
