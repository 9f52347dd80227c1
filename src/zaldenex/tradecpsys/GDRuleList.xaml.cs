/*
 * Code-behind for the rule list user control; it only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.module.gdsyn.model;
using VellaTro.utility;

namespace zaldenex.tradecpsys
{
    /// <summary>
    /// GDRuleList.xaml 的交互逻辑
    /// </summary>
    public partial class GDRuleList : System.Windows.Controls.UserControl
    {
        public GDRuleList()
        {
            // Loads the control tree declared in GDRuleList.xaml.
            InitializeComponent();
        }
    }
}
