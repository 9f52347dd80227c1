/*
 * Collects a trading account, instrument, volume multiplier and level parameters into a JObject,
 * and asks for a new grid strategy when submitted. The parameterless constructor sets up the
 * selection controls. The other constructor chains to it and then fills the controls from an
 * existing GridInstA. Submit_Click returns silently on any missing selection or failed level
 * check. The create request is sent only when no instance is being edited, and OnCreateAlog passes
 * a successful result to GridInstAManager.
 */
using static VellaTro.dll.AlvofenDll;
using VellaTro.module.gdsyn;
using VellaTro.tdcore;
using VellaTro.utility;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;

namespace zaldenex.ui_algo.grid_a
{
    /// <summary>
    /// Interaction logic for GridInstSetting.xaml
    /// </summary>
    public partial class GridInstSetting : MetroWindow
    {

        /// <summary>
        /// Set only in update mode; Submit_Click sends a create request only while this is null.
        /// </summary>
        private GridInstA _gridInstA = null;

        public GridInstSetting()
        {
            InitializeComponent();
            AccountSelectCombo.Init();
            codesComboBox.InitEX(0);
            FixedLevelParams.SetDirectMode(zaldenex.ui_algo.grid_panel.DirectMode.ALL_WAY_MODE, true);
        }

        /// <summary>
        /// When isUpdate is false, the controls are still prefilled from inst, but the title and
        /// _gridInstA stay unset, so submitting sends a new create request.
        /// </summary>
        public GridInstSetting(GridInstA inst, bool isUpdate) :this()
        {
            if (isUpdate)
            {
                this.Title = String.Format("修改策略【{0}】", inst.InstID);
                _gridInstA = inst;
            }

            AccountSelectCombo.SelectedValue = SystemData.Current.findAccountData(inst.TradeAccountId);
            codesComboBox.Instrument = inst.Instrument;
            SymbolVolUnit.Text = inst.VolTimes.ToString();
            FixedLevelParams.WriteValues(inst);
        }
        private void Submit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var account = AccountSelectCombo.SelectedAccount;
                if (account == null)
                    return;
                var symbol = codesComboBox.Instrument;
                if (symbol == null)
                    return;
                if (!FixedLevelParams.CheckValues())
                    return;
                int volTimes = zaldenex.core.VarConvert.ToInt32(SymbolVolUnit.Text.Trim());
                var data = new JObject();

                data["instType"] = (int)InstType.QH;
                data["tradeAccountId"] = account.AccountId;
                data["symbol"] = symbol.code;
                data["volUnit"] = volTimes;

                // The level panel adds its own keys to the same JObject, after the four base
                // fields.
                FixedLevelParams.ReadValues(data);
                #region 权限检查
                if (_gridInstA == null)
                {
                    // A false return shows the rights message; the outcome of an accepted request
                    // arrives later through OnCreateAlog.
                    if (!AlgoRights.CreateST((int)InstType.QH, data.ToString(), OnCreateAlog))
                    {
                        Helper.showErrorMsg("无创建此算法权限，请联系客服！", this);
                    }
                }
                #endregion 
                Close();
            }
            catch (Exception)
            {
                // Any exception while reading or converting input lands here and leaves the dialog
                // open.
                Helper.showErrorMsg("输入错误，请重新输入！", this);
                return;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnCreateAlog(string algoStr, int errNo)
        {
            // Zero means success; any other errNo is shown in brackets in the error message.
            if (errNo == 0)
            {
                GridInstAManager.Current.OnCreate(algoStr);
               
            }
            else
            {
                Helper.showErrorMsg(string.Format( "创建算法失败【{0}】!", errNo), this);
            }
        }

    }
}
