/*
 * Hosts the grid trading panel in its own window. Both constructors initialise the panel, the
 * parameterless one with no instrument or account, the other with an instrument and, if given, an
 * account; closing the window tells the panel to exit.
 */
using System.Windows;
using System.Windows.Controls;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.ui_algo
{
    /// <summary>
    /// GridTradeWnd.xaml 的交互逻辑
    /// </summary>
    public partial class GridTradeWnd : MahApps.Metro.Controls.MetroWindow
    {
        public GridTradeWnd()
        {
            this.InitializeComponent();

            GTradePanel.Init(null, null);
        }

        public GridTradeWnd(UIInstrumentData inst, FutTradeAccount account = null)
        {
            this.InitializeComponent();

            GTradePanel.Init(inst, account);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Runs as soon as closing starts, so the panel shuts down before the window is gone.
            GTradePanel.OnExit();
            base.OnClosing(e);
        }
    }
}
