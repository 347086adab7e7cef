using System;
using System.Windows.Controls;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// AutoTuningView.xaml 的交互逻辑
    /// </summary>
    public partial class AutoTuningView : UserControl
    {
        public AutoTuningView(MultiDeviceAutoTuningViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
