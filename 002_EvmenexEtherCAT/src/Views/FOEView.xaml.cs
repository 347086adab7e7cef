/*
 * Code-behind for the FOE firmware update screen, with an FOEViewModel as its DataContext. The
 * state buttons forward to matching view-model calls, but only when SlaveStatusManager reports no
 * offline slave. The update button runs a fixed chain: offline check, firmware path, at least one
 * selected slave, the CheckSlaveBoot check, a firmware choice dialog, then the FOEPasswordView
 * dialog. Only after all of these pass are the password and the chosen source path handed to the
 * view model's Update. Double-clicks on the slave list set or toggle IsSelected on the highlighted
 * rows.
 */
namespace Evmenex.EtherCAT.Views
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Models;
    using ViewModels;
    
    /// <summary>
    /// Interaction logic for FOEView.xaml
    /// </summary>
    public partial class FOEView
    {
        /// <summary>
        /// Set only by the constructor that takes a view model; every handler below dereferences
        /// it, so the view must be built through that constructor.
        /// </summary>
        private FOEViewModel viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="FOEView"/> class.
        /// </summary>
        public FOEView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FOEView"/> class.
        /// </summary>
        ///<param name="viewModel">视图模型</param>
        public FOEView(FOEViewModel viewModel)
        {
            // The check runs before InitializeComponent, so no controls are built for a null view
            // model.
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            this.InitializeComponent();
            this.viewModel = viewModel;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// A right double-click marks every highlighted slave as selected, while a left one flips
        /// each of them; with one checked and one unchecked row highlighted, a left double-click
        /// leaves the first unchecked and the second checked.
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.slaveList.SelectedItems == null)
            {
                return;
            }

            if (e.ChangedButton == MouseButton.Right)
            {
                foreach (FOESlaveViewModel item in this.slaveList.SelectedItems)
                {
                    item.IsSelected = true;
                }
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                foreach (FOESlaveViewModel item in this.slaveList.SelectedItems)
                {
                    item.IsSelected = !item.IsSelected;
                }
            }
        }

        private void Button0_Click(object sender, RoutedEventArgs e)
        {
            this.viewModel.OpenFile();
        }

        /// <summary>
        /// Any exception from the steps below, including the dialogs and Update, is caught at the
        /// end and shown as an error with its message.
        /// </summary>
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SlaveStatusManager.Default.HasOfflineSlave())
                {
                    Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接！");
                    return;
                }

                if (string.IsNullOrEmpty(this.viewModel.FirmwarePath))
                {
                    Operation.ShowWarning("EtherCAT调试软件", "文件路径为空");
                    return;
                }

                // With no slave selected the update stops silently, without a warning.
                if (!this.viewModel.Slaves.Any(f => f.IsSelected))
                {
                    return;
                }

                if (!this.viewModel.CheckSlaveBoot())
                {
                    Operation.ShowWarning("Node Master Studio", "升级前，请将从站状态切换为\"引导\"");
                    return;
                }

                var firmwares = this.viewModel.GetFirmwares();
                var vm = new SelectFirmwareViewModel(firmwares);
                if (!Operation.SelectFirmwareDialog(vm))
                {
                    return;
                }

                // The index chosen in the selection dialog picks an entry from the same list the
                // dialog was given, and that entry's Value is resolved by the view model to the
                // source path.
                var sourcePath = this.viewModel.GetFirmware(firmwares[vm.SelectedFirmwareIndex].Value);
                var passwordDlg = new FOEPasswordView();
                passwordDlg.Owner = System.Windows.Application.Current.MainWindow;
                passwordDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The password dialog sets DialogResult to true only after a successful parse, and
                // closing it any other way makes ShowDialog return false, so the cast is never
                // made on null. The password is stored before Update runs.
                if ((bool)passwordDlg.ShowDialog())
                {
                    this.viewModel.Password = passwordDlg.Password;
                    this.viewModel.Update(sourcePath);
                }
            }
            catch (Exception error)
            {
                Operation.ShowError("Node Master Studio", error.Message);
            }
        }

        /// <summary>
        /// This handler and the four below share one pattern: refuse with a warning while any slave
        /// is offline, otherwise ask the view model for one state change.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveStatusManager.Default.HasOfflineSlave())
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return;
            }

            this.viewModel.BootSlave();
        }

        private void Button4_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveStatusManager.Default.HasOfflineSlave())
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return;
            }

            this.viewModel.InitSlave();
        }

        private void Button5_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveStatusManager.Default.HasOfflineSlave())
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return;
            }

            this.viewModel.PreOpSlave();
        }

        private void Button6_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveStatusManager.Default.HasOfflineSlave())
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return;
            }

            this.viewModel.SafeOpSlave();
        }

        private void Button7_Click(object sender, RoutedEventArgs e)
        {
            if (SlaveStatusManager.Default.HasOfflineSlave())
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return;
            }

            this.viewModel.OperSlave();
        }

        /// <summary>
        /// A mouse-down on the slave list tells the view model that the selected slave may have
        /// changed.
        /// </summary>
        private void OnSlaveListCtlMouseDown(object sender, RoutedEventArgs e)
        {
            viewModel.OnSelectedSlaveChanged();
        }
    }
}
