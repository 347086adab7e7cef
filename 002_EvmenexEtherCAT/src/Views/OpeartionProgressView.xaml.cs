using System;
using System.Windows;
using System.ComponentModel;

using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// OpeartionProgressView.xaml 的交互逻辑
    /// </summary>
    public partial class OpeartionProgressView : Window
    {
        private readonly OperationProgressViewModel viewModel;

        public OpeartionProgressView()
        {
            InitializeComponent();
        }

        public OpeartionProgressView(OperationProgressViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();

            this.viewModel = viewModel;
            this.DataContext = viewModel;

            // The window closes itself once the work reports CloseThreshold, also when that
            // happened before the window was shown.
            ((INotifyPropertyChanged)viewModel).PropertyChanged += OnViewModelPropertyChanged;
            this.Loaded += (s, e) => Dispatcher.BeginInvoke(new Action(CloseIfFinished));
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OperationProgressViewModel.Progress))
                Dispatcher.BeginInvoke(new Action(CloseIfFinished));
        }

        private void CloseIfFinished()
        {
            if (IsLoaded && viewModel.Progress >= OperationProgressViewModel.CloseThreshold)
                Close();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Progress below CloseThreshold counts as unfinished. Closing then issues cancel when
            // allowed, and the window still closes because e.Cancel is never set.
            if (viewModel.Progress < OperationProgressViewModel.CloseThreshold && viewModel.IsCancelEnable)
                viewModel.CancelCommand.Execute(null);
        }
    }
}
