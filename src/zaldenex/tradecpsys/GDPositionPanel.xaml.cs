/*
 * User control whose code only loads its markup in the constructor.
 */
using VellaTro.gdsyn.model;
using System.Windows;
using System.Windows.Controls;


namespace zaldenex.tradecpsys
{
    public partial class GDPositionPanel : UserControl
    {
        public GDPositionPanel()
        {
            InitializeComponent();
        }
    }
}
