/*
 * Creates and wires the view models and controllers for a connected network. One DeviceManager is
 * created and shared with the motion simulator controller and the object dictionary tool. Connect,
 * disconnect, slave-offline, FOE-begin and user-login events drive the rest. On connect, the
 * auto-tuning controller is reinitialized only while running, and the simulator only while its
 * view is visible; both get the selected network and the devices whose Info is set. Disconnect
 * resets connection and dictionary state, while disconnect and slave-offline both close the
 * simulator and dispose a running auto-tuning controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Controller;

namespace Evmenex.EtherCAT.ViewModels {
    /// <summary>
    /// 连接从站与配置从站对象字典的ViewModel.
    /// </summary>
    public class NetworkingObjectsViewModel : INotifyPropertyChanged {
        #region Fields
        private DeviceManager _deviceManager;
        private ConnectViewModel connectVM;
        private OnlineObjectDictionaryViewModel objectDictionaryVM;
        private ObjectDictionaryToolViewModel objectDictionaryToolVM;
        private FOEViewModel foeVM;
        private bool enableClick;
        private MotionSimulatorController m_msController;
        private MultiDeviceAutoTuningController _multiAutoTuningController;
        private IViewController _documentController;
        private IViewController _viewController;
        #endregion
        #region Constractor
        /// <summary>
        /// The DeviceManager is built first because the simulator controller and dictionary tool
        /// take it in their constructors. Events are attached only after the view models they read
        /// exist.
        /// </summary>
        public NetworkingObjectsViewModel(IViewController documentController, IViewController viewController) {
            _documentController = documentController;
            _viewController = viewController;
            _deviceManager = new DeviceManager();
            ConnectVM = new ConnectViewModel(this);
            ObjectDictionaryVM = new OnlineObjectDictionaryViewModel(this);
            MSController = new MotionSimulatorController(new MotionSimulatorViewModel(), _deviceManager);
            ObjectDictionaryToolVM = new ObjectDictionaryToolViewModel(_deviceManager);
            FOEVM = new FOEViewModel(this);
            EnableClick = true;
            ConnectVM.Connecting += OnConnecting;
            ConnectVM.Disconnecting += OnDisconnecting;
            ConnectVM.SlaveOffline += OnSlaveOffline;
            FOEVM.FOEBegin += OnFOEBegin;
            // AppUser.Default holds this handler, so this object stays reachable for as long as
            // that shared user object does.
            AppUser.Default.UserLoged += OnUserLoged;

            MultiDeviceAutoTuningViewModel autuTuningVM = new MultiDeviceAutoTuningViewModel();
            // Auto-tuning gets its own view model plus the two view controllers passed to this
            // constructor.
            _multiAutoTuningController = new MultiDeviceAutoTuningController(documentController, viewController, autuTuningVM);
        }

        private void OnUserLoged(object sender, EventArgs e) {
            // FOE is enabled only for admin users, and this is checked again on each login event.
            FOEVM.IsEnable = AppUser.Default.IsAdmin();
        }

        private void OnConnecting(object sender, EventArgs e) {
            // The work is queued through ViewDispatcher.BegingInvoke rather than run inside the
            // event call.
            ViewDispatcher.BegingInvoke(() => {
                List<EtherCATDevice> devices = _deviceManager.GetEvmeNexDevice();
                if (_multiAutoTuningController.IsRuning) {
                    _multiAutoTuningController.Initialize(ConnectVM.SelectedNetwork, devices);
                }
                if (MSController.ViewModel.IsViewVisiable) {
                    MSController.Initialize(ConnectVM.SelectedNetwork, devices);
                }
            });
        }

        private void OnDisconnecting(object sender, EventArgs e) {
            // The resets and the auto-tuning disposal are queued through the dispatcher, but
            // MSController.Close below is called directly.
            ViewDispatcher.BegingInvoke(() => {
                ConnectVM.Reset();
                ObjectDictionaryVM.Reset();
                if (_multiAutoTuningController.IsRuning) {
                    _multiAutoTuningController.Dispose();
                }
            });
            MSController.Close();
        }

        /// <summary>
        /// Whichever slave number e carries, the simulator is closed and a running auto-tuning
        /// controller is disposed.
        /// </summary>
        private void OnSlaveOffline(object sender, int e) {
            MSController.Close();
            if (_multiAutoTuningController.IsRuning) {
                _multiAutoTuningController.Dispose();
            }
        }

        private void OnFOEBegin(object sender, EventArgs e) {
            // Starting an FOE transfer suspends the simulator's refresh timer.
            MSController.SuspendRefreshTimer();
        }
        #endregion
        #region Properties
        public ConnectViewModel ConnectVM {
            get { return connectVM; }
            set {
                if (Equals(connectVM, value)) {
                    return;
                }
                connectVM = value;
                RaisePropertyChanged(nameof(ConnectVM));
            }
        }
        public OnlineObjectDictionaryViewModel ObjectDictionaryVM {
            get { return objectDictionaryVM; }
            set {
                if (Equals(objectDictionaryVM, value)) {
                    return;
                }
                objectDictionaryVM = value;
                RaisePropertyChanged(nameof(ObjectDictionaryVM));
            }
        }
        public ObjectDictionaryToolViewModel ObjectDictionaryToolVM {
            get { return objectDictionaryToolVM; }
            set {
                if (Equals(objectDictionaryToolVM, value)) {
                    return;
                }
                objectDictionaryToolVM = value;
                RaisePropertyChanged(nameof(ObjectDictionaryToolVM));
            }
        }
        public FOEViewModel FOEVM {
            get { return foeVM; }
            set {
                if (Equals(foeVM, value)) {
                    return;
                }
                foeVM = value;
                RaisePropertyChanged(nameof(FOEVM));
            }
        }
        public bool EnableClick {
            get { return enableClick; }
            set {
                if (enableClick == value) {
                    return;
                }
                enableClick = value;
                RaisePropertyChanged(nameof(EnableClick));
            }
        }
        public MotionSimulatorController MSController {
            get { return m_msController; }
            set {
                if (Equals(m_msController, value)) {
                    return;
                }
                m_msController = value;
                RaisePropertyChanged(nameof(MSController));
            }
        }
        /// <summary>
        /// Auto-tuning controller and device manager are set once in the constructor and never
        /// replaced, so they raise no change notification.
        /// </summary>
        public MultiDeviceAutoTuningController MultiAutoTuningController {
            get { return _multiAutoTuningController; }
        }
        public DeviceManager DeviceManager {
            get { return _deviceManager; }
        }
        #endregion
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) {
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
                propertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
