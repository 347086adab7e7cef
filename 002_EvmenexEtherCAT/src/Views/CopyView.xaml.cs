/*
 * A window over a CopyObjectViewModel for uploading a source slave's parameters and copying them
 * to the checked target slaves. Each click builds its own progress and status view models and runs
 * the work on a worker task while the progress dialog is shown. It then lists any objects that
 * failed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// CopyView.xaml 的交互逻辑
    /// </summary>
    public partial class CopyView : Window
    {
        private readonly CopyObjectViewModel viewModel;

        public CopyView(CopyObjectViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// 上载源从站的参数
        /// </summary>
        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            // Without a source slave, the click does nothing.
            if (viewModel.SelectedSource == null)
                return;

            var progressVM = new OperationProgressViewModel("上传参数");
            var statusVM = new ObjectStatusViewModel("对象字典上传参数失败项");
            Task.Run(() => viewModel.UploadSource(progressVM, statusVM));
            Operation.OpeartionProgressDialog(progressVM);

            if (statusVM.Objects.Count > 0)
                Operation.ObjectStatusDialog(statusVM);
        }

        /// <summary>
        /// 把源从站的参数拷贝到勾选的从站，然后询问是否保存
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a source is chosen and at least one target is checked.
            if (viewModel.SelectedSource == null || viewModel.TargetSlavesVM.Count == 0)
                return;

            var progressVM = new OperationProgressViewModel("拷贝参数");
            var statusVM = new ObjectStatusViewModel("对象字典拷贝参数失败项");
            Task.Run(() => viewModel.Copy(progressVM, statusVM));
            Operation.OpeartionProgressDialog(progressVM);

            if (statusVM.Objects.Count > 0)
                Operation.ObjectStatusDialog(statusVM);

            // This runs after the progress dialog and any failure list, whether or not some
            // objects failed to copy.
            viewModel.SaveSelectDevice();
        }
    }
}
