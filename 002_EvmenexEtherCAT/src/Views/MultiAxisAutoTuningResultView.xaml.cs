/*
 * A window that shows the auto-tuning results of several axes, with the given
 * MultiAxisAutoTuningResultViewModel as its DataContext; a null view model is rejected.
 */
using System;
using System.Windows;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// MultiAxisAutoTuningResultView.xaml 的交互逻辑
    /// </summary>
    public partial class MultiAxisAutoTuningResultView : Window
    {
        public MultiAxisAutoTuningResultView(MultiAxisAutoTuningResultViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
