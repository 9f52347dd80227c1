/*
 * Code-behind for the rule panel user control; it only builds the XAML-defined layout and adds no
 * behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using VellaTro.gdsyn;
using VellaTro.gdsyn.model;
using VellaTro.utility;
using VellaTro.module.gdsyn.model;

namespace zaldenex.tradecpsys
{
    /// <summary>
    /// GDRulePanel.xaml 的交互逻辑
    /// </summary>
    public partial class GDRulePanel : System.Windows.Controls.UserControl
    {
        
        public GDRulePanel()
        {
            InitializeComponent();
        }

    }
}
