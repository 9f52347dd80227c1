/*
 * Shows the live state of one grid instance in a window. The window binds its text blocks to the
 * instance and to its Market, and lists the instance's UILevels in a data grid. It paints the
 * mid-value row and the row holding the last price in their own colours, and shows a cancel count
 * that follows a subscription. The constructor registers the window, hooks the price event and
 * subscribes. OnClosing undoes each of these, so every hook made here has a matching release
 * there.
 */
using VellaTro.utility;
using System;
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.ComponentModel;

namespace zaldenex.ui_algo.grid_a {
	/// <summary>
	/// Turns a GridInstDirection into a fixed display label for bindings. OnlySell and OnlyBuy each
	/// get their own label, and every other value falls to the default label. The incoming value
	/// must be a GridInstDirection, or the cast throws.
	/// </summary>
	public class GridInstDirectionConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			switch ((GridInstDirection)value) {
				case GridInstDirection.OnlySell:
					return "上行卖";

				case GridInstDirection.OnlyBuy:
					return "下行买";

				default:
					return "双向";
			}
		}

		/// <summary>
		/// The binding is one-way only, so converting back is refused.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// GridAStatusWnd.xaml 的交互逻辑
	/// </summary>
	public partial class GridAStatusWnd : MetroWindow  {
		private GridInstA _ngObj;
		ObjectSubscriber<int>.Observer _observer;

		/// <summary>
		/// These brushes are static, so every open status window shares the same three instances.
		/// </summary>
		private static SolidColorBrush _midValueRowBGColor = new SolidColorBrush(Colors.Gray);
		private static SolidColorBrush _normalRowBGColor = new SolidColorBrush(Colors.White);
		private static SolidColorBrush _lastPriceRowBGColor = new SolidColorBrush(Colors.YellowGreen);

		
		public GridAStatusWnd(GridInstA gridInst) {
			InitializeComponent();
			this._ngObj = gridInst;
			
			InitializeComponent();
			this.Title = string.Format("网格{0} - {1}", gridInst.InstID, gridInst.Symbol);

			this.NetGridInstStatusList.ItemsSource = gridInst.UILevels;
			
			this.LastTimeText.DataContext = this._ngObj;
			this.LastPriceText.DataContext = this._ngObj;
			this.LastPriceText2.DataContext = this._ngObj;
			
			this.AskPriceText.DataContext = this._ngObj.Market;
			this.AskVolText.DataContext = this._ngObj.Market;
			
			this.ZdValueRateText.DataContext = this._ngObj.Market;

			this.BidPriceText.DataContext = this._ngObj.Market;
			this.BidVolText.DataContext = this._ngObj.Market;

			this.SellVolText.DataContext = this._ngObj;
			this.SellAvgText.DataContext = this._ngObj;
			this.BuyVolText.DataContext = this._ngObj;
			this.BuyAvgText.DataContext = this._ngObj;

			this.BuyPositionText.DataContext = this._ngObj;
			this.SellPositionText.DataContext = this._ngObj;

			this.ProfitText.DataContext = this._ngObj;
			
			this.InstStatusText.DataContext = this._ngObj;

			// This handler keeps the window referenced from the instance, which is why OnClosing
			// removes it.
			this._ngObj.OnUpdateLastPrice += UpdateRowBackground;
			// The current count is read once here, and the subscription below keeps it current
			// after that.
			this.CancelTimesText.Text = _ngObj.TradeAccount.GetCancelTimes(_ngObj.Symbol).ToString();
			_observer = _ngObj.TradeAccount.CancelTimesSubscriber.subscribe(_ngObj.Symbol, UpdateCancelTimes);

			// The key comes from GetWndID, so OnClosing can compute the same key to remove this
			// window.
			VellaTro.cmpt.WndManager.AddWnd(GetWndID(this._ngObj), this);

			this.Loaded += NetGridInstStatus_Loaded;
		}
		/// <summary>
		/// The window key is just the instance ID as text, so registration and removal agree on it.
		/// </summary>
		public static string GetWndID(GridInstA instA) {
			return instA.InstID.ToString();
		}

		/// <summary>
		/// The first highlight waits until the window has loaded, because row containers do not
		/// exist before layout.
		/// </summary>
		void NetGridInstStatus_Loaded(object sender, RoutedEventArgs e) {
			UpdateRowBackground(_ngObj.LastPrice);
		}
		protected override void OnClosing(CancelEventArgs e) {
			if (this._observer != null) {
				_observer.dispose();
			}
			this._ngObj.OnUpdateLastPrice -= UpdateRowBackground;

			VellaTro.cmpt.WndManager.RemoveWnd(GetWndID(this._ngObj));
			base.OnClosing(e);
		}
		
		/// <summary>
		/// The subscriber passes the new count, and the text is set inside Helper.ExecInMain rather
		/// than directly.
		/// </summary>
		void UpdateCancelTimes(int val) {
			Helper.ExecInMain(() => { this.CancelTimesText.Text = val.ToString(); });
		}
		#region 状态行高亮标示
		private void UpdateMidBackground() {
			if (this._ngObj.MidValueLevel != null) {
				// A row with no generated container (before layout, or scrolled out of the virtualised
				// grid) is skipped, here and below.
				var container = this.NetGridInstStatusList.ItemContainerGenerator.ContainerFromItem(this._ngObj.MidValueLevel);
				var target = container as System.Windows.Controls.DataGridRow;
				if (target != null) target.Background = _midValueRowBGColor;
			}
		}
		/// <summary>
		/// Index into UILevels of the row painted with the last-price colour, or -1 when no row is
		/// painted.
		/// </summary>
		private int _currRow = -1;
		/// <summary>
		/// Repaints only when the level index changes. For example, if the price moves from level 3
		/// to level 4, row 3 is reset to white and row 4 turns yellow-green. If the price moves
		/// within level 4, nothing is repainted. A NaN price or fewer than two levels leaves the
		/// colours as they are, but the mid row is still refreshed first.
		/// </summary>
		private void UpdateRowBackground(double price) {
			//update mid row ui
			UpdateMidBackground();

			if (double.IsNaN(price)) {
				return;
			}
			if (_ngObj.UILevels.Count < 2) {
				return;
			}

			int rowIdx = _ngObj.GetUILevel(price);

			if (rowIdx == _currRow) {
				return;
			}

			if(_currRow != -1) {
				var container = this.NetGridInstStatusList.ItemContainerGenerator.ContainerFromItem(this._ngObj.UILevels[_currRow]);
				var target = container as System.Windows.Controls.DataGridRow;
				if (target != null) target.Background = _normalRowBGColor;
			}

			_currRow = rowIdx;
			if (_currRow != -1) { // only highlight in range
				var container = this.NetGridInstStatusList.ItemContainerGenerator.ContainerFromItem(this._ngObj.UILevels[_currRow]);
				var target = container as System.Windows.Controls.DataGridRow;
				if (target != null) target.Background = _lastPriceRowBGColor;
			}
		}
#endregion

#region 侧边按钮处理
		private void StatusControlButton_Click(object sender, RoutedEventArgs e) {
		}

		/// <summary>
		/// Asks for confirmation first and stops if the user declines. A result of 1 from the
		/// control call is shown to the user as an error dialog.
		/// </summary>
		private void OnClosePosition(object sender, RoutedEventArgs e) {
			if (!Helper.ConfirmDialog(string.Format("确认要强平此网格【{0}】的仓位!", _ngObj.InstID), "强平确认", null))
				return;
			if (VellaTro.dll.AlvofenDll.controlST(_ngObj.InstID, _ngObj.InstType, 3) == 1)
				Helper.showErrorMsg("请先停止策略!", this);
		}
#endregion
	}
}
