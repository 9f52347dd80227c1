using VellaTro.dll;
using VellaTro.module.tworld.model;
using VellaTro.utility;
using zaldenex.dll.ZftDB;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using zaldenex.dll.model;
using zaldenex.tradecp;
using VellaTro.dll.tableData;
using VellaTro.dll.sender;
using VellaTro.SimpleTradePanel;
using zaldenex.crystal.cmpt;
using Aliyun.OSS;
using VellaTro.gdsyn.model;
using zaldenex.core;
using VellaTro.trader.client;

namespace zaldenex.tradecpsys
{
    public partial class TradeCPUI : UserControl
    {
        /// <summary>
        /// Lays out the signal side on the left and the account side on the right, with the order
        /// list below both.
        /// </summary>
        public TradeCPUI()
        {
            InitializeComponent();
        }

    }
}
