/*
 * Lists one exchange's products, optionally narrowed by product type, with each product's
 * instruments nested beneath it, all taken from SystemData when the window is constructed.
 * Products are loaded first, and their ids are collected so that only instruments of accepted
 * products are attached. Instruments are keyed under their product by the ".prd" suffix on product
 * row ids. Selecting an instrument and using the add action registers it through SystemEvent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex
{
	/// <summary>
	/// SecurityWnd.xaml 的交互逻辑
	/// </summary>
	public partial class SecurityWnd : MetroWindow
	{
		/// <summary>
		/// RowType 0 is a product and 1 is an instrument. GetID returns the suffixed id, which is
		/// the key the model uses to find a parent.
		/// </summary>
		public class RowDataNode : TreeTableRow
		{
			public RowDataNode(UIProductData data) : base()
			{
				RowType = 0;
				// The ".prd" and ".sec" suffixes keep a product and an instrument that share the
				// same code from getting the same id.
				id = data._data.productId + ".prd";

				ExchID = data._data.exchId;				//市场
				Code = data._data.productId;			//代码
				Name = data._data.productName;			//名称
				VolumeMultiple = data._data.volumeMultiple;     //合约数量乘数
				PricePick = data._data.priceTick;               //最小报价单位

				MaxMarketOrderVolume = data._data.maxMarketOrderVolume; //市价单最大下单量
				MinMarketOrderVolume = data._data.minMarketOrderVolume; //市价单最小下单量
				MaxLimitOrderVolume = data._data.maxLimitOrderVolume;   //限价单最大下单量
				MinLimitOrderVolume = data._data.minLimitOrderVolume;   //限价单最小下单量

				// Product rows carry no dates, life phase or trading state. These fields get fixed
				// values, with IsTrading set to 0xFF.
				ExpireDate = null;
				StartDelivDate = null;
				EndDelivDate = null;
				SecLifePhase = 0;
				IsTrading = 0xFF;
			}

			public RowDataNode(UIInstrumentData data) : base()
			{
				RowType = 1;
				id = data.code + ".sec";

				ExchID = data.exchId;								//市场
				Code = data.code;									//代码
				Name = data.name;

				// Instrument rows zero the product-level fields, which are set only on the parent
				// product row.
				VolumeMultiple = 0;
				PricePick = 0;
				MaxMarketOrderVolume = 0;
				MinMarketOrderVolume = 0;
				MaxLimitOrderVolume = 0;
				MinLimitOrderVolume = 0;

				ExpireDate = data.expireDate;
				StartDelivDate = data.startDelivDate;
				EndDelivDate = data.endDelivDate;
				SecLifePhase = data.instLifePhase;
				IsTrading = data.isTrading;
			}

			public int RowType { get; set; } //0:品种信息 1:合约信息
			public override string GetID()
			{
				return id;
			}

			public int ExchID { get; set; }     //市场ID
			public string Code { get; set; }    //代码
			public string Name { get; set; }    //名称
			public int VolumeMultiple { get; set; } //合约数量乘数
			public double PricePick { get; set; }   //最小报价单位

			public int MaxMarketOrderVolume { get; set; }   //市价单最大下单量
			public int MinMarketOrderVolume { get; set; }   //市价单最小下单量
			public int MaxLimitOrderVolume { get; set; }   //限价单最大下单量
			public int MinLimitOrderVolume { get; set; }   //限价单最小下单量

			public string ExpireDate { get; set; }      //交割日期
			public string StartDelivDate { get; set; }  //开始交割日期
			public string EndDelivDate { get; set; }    //结束交割日期
			public byte SecLifePhase { get; set; }      //挂牌状态
			public byte IsTrading { get; set; }         //是否可交易

			string id;
		}

		/// <summary>
		/// isOption selects product types: 1 keeps type 1, 2 keeps types 2 and 6, and 3 keeps type
		/// 3. Any other value keeps every type. Only products on exchID are added.
		/// </summary>
		public SecurityWnd(int exchID, string exchName, int isOption)
		{
			InitializeComponent();

			Title = "合约列表 - " + exchName;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			// Ids of the products accepted above, used to decide which instruments to load.
			var pids = new HashSet<string>();
            //加载品种
			if (SystemData.Current.ProductMap().Count > 0)
			{
				foreach (var val in SystemData.Current.ProductMap().Values)
				{
                    if(isOption==1 && val._data.productType!=1) {
                        continue;
                    }
                    if (isOption == 2 && val._data.productType != 2 && val._data.productType!=6) {
                        continue;
                    }
                    if (isOption == 3 && val._data.productType != 3) {
                        continue;
                    }
                    if (val._data.exchId == exchID)
					{
						pids.Add(val._data.productId);
						m_dataModel.Add(new RowDataNode(val));
					}
				}
			}

            //加载合约
			if (SystemData.Current.getInstMap().Count > 0)
			{
				foreach (var val in SystemData.Current.getInstMap().Values)
				{
					// An instrument is attached under productID + ".prd", which matches the id the
					// product row built, so products must already be in the model.
					if (pids.Contains(val.productID))
					{
						m_dataModel.Add(new RowDataNode(val), val.productID + ".prd");
					}
				}
			}

			// Row numbers are reassigned once both levels are loaded, and only then is the model
			// bound to the grid.
			m_dataModel.resetRowNo();
			ProductDataTree.DataContext = m_dataModel;
        }

		void Export_Click(object sender, RoutedEventArgs e)
		{
			Helper.exportFile(ProductDataTree);
		}

		void Expand_Click(object sender, RoutedEventArgs e)
		{
			m_dataModel.Expand(true);
		}

		void UnExpand_Click(object sender, RoutedEventArgs e)
		{
			m_dataModel.Expand(false);
		}

		void ProductDataTree_LoadingRow(object sender, DataGridRowEventArgs e)
		{
			var dr = e.Row;
			var node = e.Row.Item as RowDataNode;
			// Product rows get the expand colour and instrument rows white.
			if (node.RowType == 0)
			{
				dr.Background = Helper.getExpandRowColor();
			}
			else
			{
				dr.Background = Brushes.White;
			}
		}

        void AddCustom_Click(object sender, RoutedEventArgs e)
        {
            // Only instrument rows are registered. No selection, or a selected product row, does
            // nothing. The numeric exchange id is converted to its name before the call.
            var selectRow = ProductDataTree.SelectedItem as RowDataNode;
            if(selectRow!=null && selectRow.RowType==1) {
                SystemEvent.Current.addCustomlistener(selectRow.Code, AlvofenDll.getExchName(selectRow.ExchID));
            }
        }

        private TreeTableModel m_dataModel = new TreeTableModel();
	}
}
