/*
 * The window for SelectDeviceView.xaml; it adds no logic of its own and sets no DataContext here.
 */
using System.Windows;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// SelectDeviceView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDeviceView : Window
    {
        public SelectDeviceView()
        {
            InitializeComponent();
        }
    }
}
