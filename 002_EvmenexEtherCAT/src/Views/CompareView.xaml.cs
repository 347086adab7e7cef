/*
 * A window over a CompareObjectViewModel for uploading slave parameters from the drives and
 * comparing them. It compares two chosen slaves against each other, a single chosen slave, or the
 * data in a file picked through Open. Upload starts each slave's upload on a worker task and then
 * shows that slave's progress dialog. All slaves of one click share one status view model, so
 * failures are listed once at the end. The compare handlers return silently when the slave or file
 * they need is not set.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// CompareView.xaml 的交互逻辑
    /// </summary>
    public partial class CompareView : Window
    {
        private readonly CompareObjectViewModel viewModel;

        public CompareView(CompareObjectViewModel viewModel)
        {
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");

            InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// 从驱动器上载从站参数，失败项以状态窗口列出
        /// </summary>
        private void Upload(params SlaveViewModel[] slaves)
        {
            // One status view model serves the whole call. Failures from every slave collect in it
            // and are checked after the last progress dialog returns.
            var statusVM = new ObjectStatusViewModel("对象字典上传参数失败项");
            foreach (var slave in slaves)
            {
                // Unset selections are skipped. For example, Upload(Slave0, Slave1) with only
                // Slave0 chosen uploads just Slave0, and a call where every slave is null shows no
                // dialog at all.
                if (slave == null)
                    continue;

                var progressVM = new OperationProgressViewModel("上传参数");
                // A foreach variable is new in each pass, so each task captures its own slave even
                // though the loop moves on.
                Task.Run(() => viewModel.Upload(slave, progressVM, statusVM));
                Operation.OpeartionProgressDialog(progressVM);
            }

            if (statusVM.Objects.Count > 0)
                Operation.ObjectStatusDialog(statusVM);
        }

        private void UploadSlaves_Click(object sender, RoutedEventArgs e)
        {
            Upload(viewModel.Slave0, viewModel.Slave1);
        }

        private void UploadSlave_Click(object sender, RoutedEventArgs e)
        {
            Upload(viewModel.Slave2);
        }

        private void UploadAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the Slaves collection into an array so it can be passed as Upload's params
            // argument.
            var slaves = new SlaveViewModel[viewModel.Slaves.Count];
            viewModel.Slaves.CopyTo(slaves, 0);
            Upload(slaves);
        }

        private void CompareSlaves_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.Slave0 == null || viewModel.Slave1 == null)
                return;

            viewModel.Compare(viewModel.Slave0, viewModel.Slave1);
        }

        private void CompareDefault_Click(object sender, RoutedEventArgs e)
        {
            if (viewModel.Slave2 == null)
                return;

            viewModel.Compare(viewModel.Slave2);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            viewModel.Open();
        }

        private void CompareFile_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(viewModel.FilePath))
                return;

            // Only this handler catches exceptions. An exception from the file comparison becomes
            // an error box instead of leaving the click handler.
            try
            {
                viewModel.Compare();
            }
            catch (Exception ex)
            {
                Operation.ShowError("EtherCAT调试软件", ex.Message);
            }
        }
    }
}
