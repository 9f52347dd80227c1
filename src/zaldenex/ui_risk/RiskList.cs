/*
 * RiskEvent describes one entry of the risk settings menu: a display name, a selection flag, an
 * ID, child entries and the page it opens. RiskList.Start starts the risk log listener, the
 * auto-close manager, and the loss and open-limit rule configs, each through its shared Current
 * instance.
 */
using System.Collections.Generic;
using zaldenex.ui_risk.close_risk;
using zaldenex.ui_risk.lose_risk;
using zaldenex.ui_risk.open_risk;
using System.Windows.Controls;

namespace zaldenex.ui_risk
{
    /// <summary>
    /// 风控规则=> 可配置项
    /// </summary>
    class RiskEvent
    {
        /// <summary>
        /// 显示的名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// 唯一ID
        /// </summary>
        public string ID;
        /// <summary>
        ///  子菜单
        /// </summary>
        public List<RiskEvent> Childern { get; set; }
        /// <summary>
        /// 对应的界面
        /// </summary>
        public Page RCPage { get; set; }
        /// <summary>
        /// The child list starts empty, so menu code can add to it without a null check.
        /// </summary>
        public RiskEvent() 
        {
            Childern = new List<RiskEvent>();
        }
    }
    /// <summary>
    /// 风控规则 配置
    /// </summary>
    class RiskList
    {
        public static RiskList Current = new RiskList();
        public void Start()
        {
            RiskLogRecords.Current.Start();
            AutoCloseManger.Current.Start();
            RCAbsLoseConfig.Current.Start();
            RCDayLoseConfig.Current.Start();
            RCSumLoseConfig.Current.Start();
            RCOpenLimitConfig.Current.Start();
        }
    }
}
