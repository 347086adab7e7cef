/*
 * Manages the EtherCAT master connection for the UI: choosing an adapter, scanning it for slaves
 * on a background task behind a cancellable progress dialog, and wiring the found slaves into the
 * parent's device manager, object dictionary and FoE views and the PDO refresh loop. Scan confirms
 * with the user and calls RefreshSlaveDevice, which runs the private Scan worker and then reports
 * unknown products or versions. After a successful scan, a 100 ms timer polls slave status and
 * raises SlaveOffline when the connection drops. Disconnecting stops the PDO loop, the status
 * manager and the timer before closing the network, and isCommandEnable gates both commands while
 * either operation runs.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Evmenex.EtherCAT.ViewModels
{
    public class ConnectViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Held by RefreshSlaveDevice for its whole scan-and-report pass and by every MonitorLoop
        /// tick. Status polling therefore never walks Slaves while a refresh holds it, and two
        /// refreshes never overlap.
        /// </summary>
        private readonly object locker = new object();

        private List<string> networks;
        private string selectedNetwork;
        private ObservableCollection<SlaveViewModel> slaves;
        private DelegateCommand scanCommand;
        private DelegateCommand disconnectCommand;

        private readonly NetworkingObjectsViewModel parent;
        /// <summary>
        /// False while a scan or a disconnect is in progress. CanScan reads it, so both commands
        /// stay disabled until the finally blocks set it back.
        /// </summary>
        private Boolean isCommandEnable = true;
        /// <summary>
        /// Set by Initialize and by MonitorLoop from live status, and cleared on teardown or when a
        /// slave goes offline. FreeNetworkInternal reads it to decide whether there is anything to
        /// tear down.
        /// </summary>
        private Boolean isConnected;

        /// <summary>
        /// System.Timers.Timer raises MonitorLoop on thread-pool threads; it runs only between
        /// StartStatusMonitor and StopStatusMonitor.
        /// </summary>
        private Timer statusTimer;

        public ConnectViewModel(NetworkingObjectsViewModel parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            this.parent = parent;
            Slaves = new ObservableCollection<SlaveViewModel>();

            ScanCommand = new DelegateCommand(Scan, CanScan);
            // Disconnect shares CanScan, so it is also disabled while no adapter is selected or
            // while an operation is running.
            DisconnectCommand = new DelegateCommand(FreeNetwork, CanScan);
            // Loaded up front because CreateSlaveViewModel and the version check in
            // RefreshSlaveDevice both look slaves up in it.
            SlaveInformationManager.Default.Reload();

            statusTimer = new Timer();
            statusTimer.Interval = 100;
            statusTimer.Elapsed += MonitorLoop;
        }

        #region properties

        /// <summary>
        /// The setter stores the list without raising a change notification.
        /// </summary>
        public List<string> Networks
        {
            get { return networks; }
            set
            {
                if (Object.Equals(Networks, value))
                    return;
                networks = value;
            }
        }

        /// <summary>
        /// Compared ordinally. A real change re-evaluates both commands because CanScan needs a
        /// non-empty selection. The scan finds its adapter by this value's position in Networks.
        /// </summary>
        public string SelectedNetwork
        {
            get { return selectedNetwork; }
            set
            {
                if (string.Equals(selectedNetwork, value, StringComparison.Ordinal))
                    return;
                selectedNetwork = value;
                OnSelectedNetworkChanged();
            }
        }

        public ObservableCollection<SlaveViewModel> Slaves
        {
            get { return slaves; }
            set
            {
                if (Object.Equals(Slaves, value))
                    return;
                slaves = value;
            }
        }

        public Boolean IsConnected => isConnected;

        public DelegateCommand ScanCommand
        {
            get { return scanCommand; }
            set
            {
                if (Object.Equals(scanCommand, value))
                    return;
                scanCommand = value;
            }
        }

        public DelegateCommand DisconnectCommand
        {
            get { return disconnectCommand; }
            set
            {
                if (Object.Equals(disconnectCommand, value))
                    return;
                disconnectCommand = value;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Carries the number of the offline slave reported by SlaveStatusManager.
        /// </summary>
        public event EventHandler<int> SlaveOffline;
        public event EventHandler Connecting;
        public event EventHandler Disconnecting;
        #endregion

        /// <summary>
        /// Replaces Networks with the adapters found. On any exception the old list stays and an
        /// error dialog is shown.
        /// </summary>
        public void RefreshNetwork()
        {
            try
            {
                Networks = Operation.ScanNetwork();
            }
            catch (Exception)
            {
                Operation.ShowError("Node Master Studio", "扫描网卡失败");
            }
        }

        /// <summary>
        /// Runs only if the user confirms the warning dialog, then scans with the retry count from
        /// settings.
        /// </summary>
        public void Scan()
        {
            if (Operation.ShowWarning("Node Master Studio", "请确认总线上是否有其他主站！"))
            {
                RefreshSlaveDevice(Settings.Default.ConnectMaxTries);
            }
        }

        public Boolean CanScan()
        {
            return isCommandEnable && !string.IsNullOrEmpty(SelectedNetwork);
        }

        /// <summary>
        /// Background worker for RefreshSlaveDevice. It disables the commands, tears down any
        /// existing session, waits one second, then scans. An empty result counts as an error
        /// unless the user cancelled; a non-empty result is initialized on the UI thread and
        /// announced through Connecting. The finally block re-enables the commands even after an
        /// exception.
        /// </summary>
        private void Scan(OperationProgressViewModel pvm, int retries)
        {
            try
            {
                isCommandEnable = false;
                UpdateCommandStatus();

                // An existing session is closed first, so the scan starts from a disconnected
                // adapter.
                FreeNetworkInternal();
                Thread.Sleep(1000);
                List<SlaveViewModel> devices = TryScanSlaveDevice(retries, pvm.TokenSource.Token);
                // The dialog is closed before the result is inspected. HasError and Error set
                // after this point are read by RefreshSlaveDevice after its dialog call.
                pvm.Close();
                if (devices.Count == 0)
                {
                    if (pvm.TokenSource.IsCancellationRequested)
                        return;
                    pvm.HasError = true;
                    pvm.Error = "连接失败！";
                }
                else
                {
                    // Initialize changes collections bound to the view, so it runs through the
                    // dispatcher.
                    ViewDispatcher.Invoke(() =>
                    {
                        Initialize(devices);
                    });
                    OnConnecting();
                    pvm.Success = true;
                }
            }
            catch (Exception)
            {
                pvm.HasError = true;
                pvm.Error = "网络扫描失败!";
                pvm.Close();
            }
            finally
            {
                isCommandEnable = true;
                UpdateCommandStatus();
            }
        }



        /// <summary>
        /// Holds locker for the whole sequence: it starts the scan task with the dialog's
        /// cancellation token, opens the progress dialog, and then shows any error. Afterwards,
        /// every slave with a valid PID is checked against the slave information. Rows for an
        /// unknown product code and for a known product with an unknown version go into one dialog,
        /// which is shown only when at least one row exists.
        /// </summary>
        public void RefreshSlaveDevice(int retries)
        {
            lock (locker)
            {
                OperationProgressViewModel pvm = new OperationProgressViewModel();
                pvm.IsIndeterminate = true;
                pvm.IsCancelEnable = true;
                pvm.Title = "Node Master Studio";
                pvm.Detail = "正在扫描";
                Task.Run(() =>
                {
                    Scan(pvm, retries);
                }, pvm.TokenSource.Token);
                Operation.OpeartionProgressDialog(pvm);
                if (pvm.HasError)
                {
                    Operation.ShowError("Node Master Studio", pvm.Error);
                }

                //监测是否存在非法设备（版本号、设备名）
                List<DeviceVersionViewModel> Message = new List<DeviceVersionViewModel>();

                // InvalidPID marks slaves whose vendor ID could not be matched in
                // CreateSlaveViewModel. They are excluded from both checks.
                var unknownProducts = Slaves.Where(s => s.PID != Operation.InvalidPID && !SlaveInformationManager.Default.ContainProductCode(s.PID))
                   .Select(s => new DeviceVersionViewModel(s.Number, s.Name, s.Version.ToString(), "不存在"));

                Message.AddRange(unknownProducts);

                // The ContainProductCode condition keeps this list disjoint from the
                // unknown-product list, so each slave is reported at most once.
                var unknownVersions = Slaves.Where(s => s.PID != Operation.InvalidPID && !SlaveInformationManager.Default.ContainVersion(s.PID, s.Version) && SlaveInformationManager.Default.ContainProductCode(s.PID))
                       .Select(s => new DeviceVersionViewModel(s.Number, s.Name, s.Version.ToString(), SlaveInformationManager.Default.GetInfo(s.PID, s.Version).Version.ToString()));

                Message.AddRange(unknownVersions);
                if (Message.Count > 0)
                {
                    Operation.DeviceVersionDialog(Message);
                }

            }
        }


        /// <summary>
        /// Overload that cannot be cancelled.
        /// </summary>
        public List<SlaveViewModel> TryScanSlaveDevice(int maxTries)
        {
            return TryScanSlaveDevice(maxTries, CancellationToken.None);
        }

        /// <summary>
        /// Returns an empty list when maxTries &lt;= 0, on cancellation, or when every try finds
        /// nothing; each empty try sleeps 2 s. The first non-empty scan ends the loop, and slaves
        /// are numbered from 1 in scan order. Example: maxTries 3 with an empty bus makes three
        /// scans and sleeps about 6 s in total.
        /// </summary>
        public List<SlaveViewModel> TryScanSlaveDevice(int maxTries, CancellationToken cancellationToken)
        {
            List<SlaveViewModel> devices = new List<SlaveViewModel>();
            if (maxTries <= 0)
                return devices;
            // 扫描n次之后，才返回扫不到设备
            for (int i = 0; i < maxTries; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                    return devices;
                // The adapter is identified by the position of SelectedNetwork in Networks.
                List<string> slaveNames = Operation.ScanDevice(Networks.IndexOf(SelectedNetwork), 0);
                if (slaveNames.Count == 0)
                {
                    Thread.Sleep(2000);
                }
                else
                {
                    for (Int32 j = 0; j < slaveNames.Count; j++)
                    {
                        Int32 number = j + 1;
                        // 找到设备
                        var model = CreateSlaveViewModel(number, slaveNames[j]);
                        devices.Add(model);
                    }
                    return devices;
                }
            }
            return devices;
        }

        /// <summary>
        /// Builds one slave view model from reads on the bus. If the vendor ID does not match, the
        /// slave becomes an unknown device with InvalidPID and version 0.0.0. For a known product
        /// code, the version is read with the axis count and protocol of its 1.0.0 entry. For an
        /// unknown product code, the scanned name is kept with a suffix and the version is read
        /// with zero axes over Rs232. The final constructor flag is false only for the
        /// known-product case.
        /// </summary>
        private SlaveViewModel CreateSlaveViewModel(int slaveNumber, string slaveName)
        {
            if (Operation.ReadVid(slaveNumber) == Operation.ValidVID)
            {
                UInt32 pid = Operation.ReadPid(slaveNumber);
                if (SlaveInformationManager.Default.ContainProductCode(pid))
                {
                    // Version 1.0.0 is used only to find the axis count and protocol needed to
                    // read the real version from the device.
                    SlaveVersion defaultver = new SlaveVersion(1, 0, 0);
                    SlaveInformation si = SlaveInformationManager.Default.GetInfo(pid, defaultver);
                    SlaveVersion version = Operation.UploadVersion(slaveNumber, si.AxisCount, si.AppProtocol);
                    return new SlaveViewModel(slaveNumber, SlaveInformationManager.Default.GetName(pid), pid, version, false);
                }
                else
                {
                    return new SlaveViewModel(slaveNumber, slaveName + "(不支持)", pid, Operation.UploadVersion(slaveNumber, 0, AppProtocol.Rs232), true);
                }

            }
            else
            {
                return new SlaveViewModel(slaveNumber, "未知设备", Operation.InvalidPID, new SlaveVersion(0, 0, 0), true);
            }
        }

        /// <summary>
        /// Runs teardown on a thread-pool thread so the caller returns at once; FreeNetworkNow does
        /// the same work synchronously.
        /// </summary>
        public void FreeNetwork()
        {
            Task.Run(new Action(FreeNetworkInternal));
        }

        public void FreeNetworkNow()
        {
            FreeNetworkInternal(); 
        }

        /// <summary>
        /// Returns at once when the master is neither connected nor status-polling. Otherwise it
        /// raises Disconnecting, then stops the PDO refresh loop, the status manager and the status
        /// timer, and only then closes the network. Errors are shown through the dispatcher because
        /// this can run off the UI thread.
        /// </summary>
        private void FreeNetworkInternal()
        {
            if (!isConnected && !SlaveStatusManager.Default.IsRunning)
                return;
            try
            {
                isCommandEnable = false;
                UpdateCommandStatus();
                OnDisconnecting();
                PdoClient.Default.StopRefreshLoop();
                SlaveStatusManager.Default.Stop();
                StopStatusMonitor();
                Operation.DiconnectNetwork();
                // Cleared only after every earlier step succeeds; after an exception it keeps its
                // previous value.
                isConnected = false;
                Thread.Sleep(200);
            }
            catch (Exception)
            {
                ViewDispatcher.Invoke(() => { Operation.ShowError("Node Master Studio", "网络断开失败!"); });
            }
            finally
            {
                isCommandEnable = true;
                UpdateCommandStatus();
            }
        }
        /// <summary>
        /// Marshalled to the dispatcher because it is called from background tasks as well as from
        /// the UI thread.
        /// </summary>
        private void UpdateCommandStatus()
        {
            ViewDispatcher.Invoke(() =>
            {
                ScanCommand.RaiseCanExecuteChanged();
                DisconnectCommand.RaiseCanExecuteChanged();
            });
        }
        private void OnSelectedNetworkChanged()
        {
            UpdateCommandStatus();
        }

        /// <summary>
        /// Scan calls this through the dispatcher. It replaces Slaves and the parent's device list,
        /// rebuilds the object dictionary and FoE views, and starts status tracking for the scanned
        /// numbers. Then it starts the PDO loop over the devices, asks each device to switch from
        /// its current state to Operation, clears alarms, and starts the 100 ms monitor last.
        /// </summary>
        public void Initialize(IEnumerable<SlaveViewModel> slaves)
        {
            Slaves.Clear();
            Operation.Append<SlaveViewModel>(Slaves, slaves);

            var devMgr = parent.DeviceManager;
            devMgr.Devices.Clear();
            foreach (var slave in slaves)
            {
                // Each device is built from the slave information matching its PID and version,
                // and keeps the scanned slave number.
                devMgr.Devices.Add(DeviceFactory.Create(SlaveInformationManager.Default.GetInfo(slave.PID, slave.Version), slave.Number));
            }

            parent.ObjectDictionaryVM.Reset();
            parent.ObjectDictionaryVM.InitializeSlaveData(slaves);
            parent.ObjectDictionaryVM.InitializeNavigation(slaves);
            parent.ObjectDictionaryVM.TreeHeader = SelectedNetwork;
            parent.FOEVM.Initialize(slaves);
            // Set before monitoring starts, so the first tick that finds an offline slave raises
            // SlaveOffline.
            isConnected = true;
            var slaveNumbers = slaves.Select(s => s.Number);          
            SlaveStatusManager.Default.Init(slaveNumbers);
            SlaveStatusManager.Default.Start();
            //初始化从站数据
            PdoClient.Default.Initialize(devMgr.Devices);
            //启动循环
            PdoClient.Default.StartRefreshLoop();
            //初始化状态为OP
            foreach (var device in devMgr.Devices)
            {
                // Each device's current state comes from the status manager, which was started
                // above.
                device.SwitchEtherCATMode((SlaveStatus)SlaveStatusManager.Default.GetSlaveStatus(device.Number), SlaveStatus.Operation);
            }
            //清除报警
            PdoClient.Default.ClearAlarm();
            
            //开始监测
            StartStatusMonitor();
           
        }


        /// <summary>
        /// Clears only the slave list; the connection, the device manager and the timer are left as
        /// they are.
        /// </summary>
        public void Reset()
        {
            Slaves.Clear();
        }

        #region monitor
        public void StartStatusMonitor()
        {
            statusTimer.Start();
        }

        public void StopStatusMonitor()
        {
            statusTimer.Stop();
        }

        /// <summary>
        /// Timer handler. It refreshes all statuses, copies each slave's online flag, then updates
        /// isConnected. SlaveOffline fires only on a transition: the first tick that sees an
        /// offline slave while isConnected is true raises it and clears the flag. Later ticks stay
        /// silent until a tick with no offline slave sets the flag again. Example: ticks online,
        /// offline, offline, online, offline raise the event twice.
        /// </summary>
        private void MonitorLoop(Object sender, EventArgs e)
        {
            lock (locker)
            {
                SlaveStatusManager.Default.Refresh();
                foreach (var slave in Slaves)
                {
                    slave.Online = SlaveStatusManager.Default.IsSlaveOnline(slave.Number);
                }
                Int32 slaveNumber;
                if (SlaveStatusManager.Default.HasOfflineSlave(out slaveNumber))
                {
                    if (isConnected)
                        OnSlaveOffline(slaveNumber);
                    isConnected = false;
                }
                else
                {
                    isConnected = true;
                }
            }
        }

        #endregion

        #region OnEvent
        protected virtual void OnSlaveOffline(Int32 slaveNumber)
        {
            SlaveOffline?.Invoke(this, slaveNumber);
        }

        protected virtual void OnConnecting()
        {
            Connecting?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnDisconnecting()
        {
            Disconnecting(this, EventArgs.Empty);
        }
        #endregion
        #region notify
        /// <summary>
        /// Declared for the interface; no member of this class raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

    }
}
