/*
 * Builds the motion-simulator page. It creates one controller per panel and per mode, all around
 * the shared PdoClient.Default, wires the view model's commands and events to them, and drives
 * them from two System.Timers.Timer instances. Initialize hands the device list to every
 * controller, starts both timers and selects the first device node. A CurrentDevice property
 * change is handled by OnCurrentDeviceChanged, which reads the slave's supported-mode bits and
 * passes the number and axis first to the PDO client and then to every controller. Every 100 ms
 * status tick refreshes all panels; every fifth tick it also queues an enable and command-state
 * refresh on the view dispatcher. The 2000 ms parameter tick uploads parameters for the mode the
 * drive reports.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Timers;

namespace Evmenex.EtherCAT.Controller
{
    public class MotionSimulatorController
    {
        #region 字段

        private DeviceTreeController dtController;        

        private ControlMotorController cmController;
        
        private ControlWordStatusWordController csController;
        
        private DigitalInputController diController;

        private HMController hmController;

        private PTController ptController;

        private PVController pvController;

        private PPController ppController;

        private System.Timers.Timer statusTimer;

        private System.Timers.Timer parameterTimer;

        private PdoClient pdoClient;

        /// <summary>
        /// Set true in Initialize and false in Close. Both timer handlers check it, so a tick that
        /// fires after Close does no work.
        /// </summary>
        private bool enableRefreshStatus;

        /// <summary>
        /// Counts status ticks between enable-state refreshes; see OnUpdateStatus.
        /// </summary>
        private int enableStatusCounter;

        private readonly DeviceManager deviceManager;
        #endregion  字段

        #region 构造函数

        public MotionSimulatorController(MotionSimulatorViewModel viewModel, DeviceManager deviceManager)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            // 公共
            pdoClient = PdoClient.Default;            
            // Every panel controller below receives the same PDO client, so a retarget through
            // pdoClient.UpdateDevice affects them all.
            dtController = new DeviceTreeController(viewModel.DeviceTreeVM);

            // 基础
            cmController = new ControlMotorController(viewModel.ControlMotorVM, pdoClient);
            csController = new ControlWordStatusWordController(viewModel.ControlWordVM, pdoClient);
            diController = new DigitalInputController(viewModel.DigitalInputVM, pdoClient);

            // 模式
            hmController = new HMController(viewModel.HMVM, pdoClient);
            ptController = new PTController(viewModel.PTVM, pdoClient);
            pvController = new PVController(viewModel.PVVM, pdoClient);
            ppController = new PPController(viewModel.PPVM, pdoClient);
            // 模式数据更改事件
            hmController.RegisterSlaveObjectDataChanged(this);
            ptController.RegisterSlaveObjectDataChanged(this);
            pvController.RegisterSlaveObjectDataChanged(this);
            ppController.RegisterSlaveObjectDataChanged(this);
            // 模式保存
            hmController.ViewModel.SaveCommand = new DelegateCommand(Save, () => { return hmController.IsCommandEnable; });
            ptController.ViewModel.SaveCommand = new DelegateCommand(Save, () => { return ptController.IsCommandEnable; });
            pvController.ViewModel.SaveCommand = new DelegateCommand(Save, () => { return pvController.IsCommandEnable; });
            ppController.ViewModel.SaveCommand = new DelegateCommand(Save, () => { return ppController.IsCommandEnable; });

            // 状态定时器
            statusTimer = new System.Timers.Timer();
            // Both timers start stopped and run only after StartRefreshTimer.
            statusTimer.Interval = 100;
            statusTimer.Elapsed += new ElapsedEventHandler(OnUpdateStatus);
            // 定时读取参数
            parameterTimer = new System.Timers.Timer();
            parameterTimer.Interval = 2000;
            parameterTimer.Elapsed += new ElapsedEventHandler(OnUpdateParameter);
            // 使能状态计数器
            enableStatusCounter = 0;

            // The handlers wired below reach the view model through this property, so it is set
            // before them.
            ViewModel = viewModel;
            this.deviceManager = deviceManager;

            // 设备改变事件
            PropertyChangedEventManager.AddHandler(ViewModel.DeviceTreeVM, OnCurrentDeviceChanged, "CurrentDevice");
            // 模式改变事件
            ViewModel.ControlMotorVM.ModeChanged += OnModeChanged;
            // 使能及急停命令
            cmController.ViewModel.EnableCommand = new DelegateCommand(Enable, () => { return cmController.IsCommandEnable; });
            // Enable and emergency stop are commands on the motor panel's view model, but they run
            // here, where EnmergencyStop's callback also refreshes the mode controller for the
            // reported mode. Both can execute once cmController.UpdateDevice sets IsCommandEnable.
            cmController.ViewModel.EnmergencyStopCommand = new DelegateCommand(EnmergencyStop, () => { return cmController.IsCommandEnable; });
        }

        #endregion 构造函数

        #region 属性

        public MotionSimulatorViewModel ViewModel { get; }    
        
        #endregion 属性

        #region  数据改变的相关事件及处理函数

        /// <summary>
        /// PDO下载到从站数据字典事件。
        /// </summary>
        public event SlaveObjectValueChangedEventHandler SlaveObjectValueChanged;

        #endregion

        #region  方法

        /// <summary>
        /// 保存数据。
        /// </summary>
        public void Save()
        {
            // Uses the selected device's number to fetch the device from the tree controller; the
            // device is then saved through a progress operation.
            int number = ViewModel.DeviceTreeVM.CurrentDevice.Number;
            Operation.SaveParameterWithProgress(dtController.GetDevice(number));
        }
      
        /// <summary>
        /// 触发一个<see cref="M:SlaveObjectValueChanged"/>事件。
        /// </summary>
        /// <param name="sender">事件发送方</param>
        /// <param name="e">事件数据</param>
        public void RaiseSlaveObjectValueChanged(object sender, SlaveObjectValueChangedEventArgs e)
        {
            // With no subscribers, the raise does nothing.
            if (SlaveObjectValueChanged != null)
            {
                SlaveObjectValueChanged(sender, e);
            }
        }

        /// <summary>
        /// 初始化运动模拟器。
        /// </summary>
        /// <param name="network">网络名称</param>
        /// <param name="devices">从站设备集合</param>
        public void Initialize(string network, List<EtherCATDevice> devices)
        {
            // Every controller is filled before the timers start and before a device is selected,
            // so the first tick and the first OnCurrentDeviceChanged find their maps ready.
            dtController.Initialize(network, devices);
            csController.Initialize(devices);
            cmController.Initialize(devices);
            diController.Initialize(devices);
            hmController.Initialize(devices);
            ptController.Initialize(devices);
            pvController.Initialize(devices);
            ppController.Initialize(devices);
            // 开启定时器刷新状态
            StartRefreshTimer();
            // Ticks that arrive between starting the timers and this line skip their work.
            enableRefreshStatus = true;

            ViewModel.IsViewVisiable = true;
            
            // 选中并绑定第一个设备
            if (ViewModel.DeviceTreeVM.DeviceNode.Count > 0)
            {
                // Setting CurrentDevice leads to OnCurrentDeviceChanged, and IsSelected marks the
                // node in the tree. An empty device list leaves the selection as it was.
                ViewModel.DeviceTreeVM.CurrentDevice = ViewModel.DeviceTreeVM.DeviceNode[0].Item;
                ViewModel.DeviceTreeVM.DeviceNode[0].IsSelected = true;
            }
        }

        /// <summary>
        /// 开始定时器刷新状态。
        /// </summary>
        public void StartRefreshTimer()
        {
            statusTimer.Start();
            parameterTimer.Start();
        }

        /// <summary>
        /// 停止运行刷新定时器。
        /// </summary>
        public void SuspendRefreshTimer()
        {
            statusTimer.Stop();
            parameterTimer.Stop();
        }

        /// <summary>
        /// 伺服使能和去使能。
        /// </summary>
        public void Enable()
        {
            // 未获取从站状态，不允许操作
            if (!Operation.IsOp(SlaveStatusManager.Default.GetSlaveStatus(cmController.CurrentSlaveNumber), false))
            {
                // Nothing happens unless the slave's status passes Operation.IsOp.
                return;
            }

            if (pdoClient.IsFault())
            {
                Operation.ShowError("EtherCAT调试软件", "从站报警");
                return;
            }

            // The command toggles the servo. An enabled drive is disabled, using
            // DisableAfterEmergencyStop while an emergency stop is active. A disabled drive is
            // enabled. A faulted drive gets an error dialog instead.
            if (pdoClient.IsEnable())
            {
                PdoAction action = pdoClient.IsEnmergencyStop() ? PdoAction.DisableAfterEmergencyStop : PdoAction.Disable;
                pdoClient.Run(action);
            }
            else
            {
                pdoClient.Run(PdoAction.Enable);
            }
        }

        /// <summary>
        /// 急停。
        /// </summary>
        public void EnmergencyStop()
        {
            // Runs the emergency stop with a null parameter. When the callback fires, a dispatcher
            // call refreshes the enable cache and the command state of the controller for the
            // reported mode. Any other mode refreshes no mode controller.
            pdoClient.Run(PdoAction.EmergencyStop, null, psm =>
            {
                ViewDispatcher.BegingInvoke(() =>
                {
                    cmController.UpdateEnableStatus();
                    switch ((MotionSimulatorMode)pdoClient.ModesOfOperDispRx)
                    {
                        case MotionSimulatorMode.HM:
                            hmController.UpdateCommandStatus();
                            break;
                        case MotionSimulatorMode.PT:
                            ptController.UpdateCommandStatus();
                            break;
                        case MotionSimulatorMode.PV:
                            pvController.UpdateCommandStatus();
                            break;
                        case MotionSimulatorMode.PP:
                            ppController.UpdateCommandStatus();
                            break;
                    }
                });
            });
        }

        /// <summary>
        /// 在进入后台前调用。
        /// </summary>
        public void Close()
        {
            // The flag goes off first, so ticks still running or arriving late skip their work.
            // Then the PDO items are disabled, the timers stop, and the four mode panels' commands
            // are disabled through the dispatcher.
            enableRefreshStatus = false;
            pdoClient.DisableAllItem();
            SuspendRefreshTimer();
            ViewDispatcher.BegingInvoke(() =>
            {
                hmController.DisableCommandStatus();
                ppController.DisableCommandStatus();
                ptController.DisableCommandStatus();
                pvController.DisableCommandStatus();
            });
        }

        #endregion 方法

        #region 事件处理函数

        /// <summary>
        /// 当视图中设备选择发生改变时，该事件触发。
        /// </summary>
        private void OnCurrentDeviceChanged(object sender, PropertyChangedEventArgs e)
        {
            // With a cleared selection, or a number the device manager cannot resolve, the
            // controllers keep the previous selection.
            var cd = ViewModel.DeviceTreeVM.CurrentDevice;
            if (cd == null)
            {
                return;
            }
            var device = deviceManager.SelectDevice(cd.Number);
            if (device == null)
            {
                return;
            }

            int operationMode;
            // 获取从站的运行模式支持信息
            device.ReadInt32(0x6502, 0, out operationMode);
            bool supportHM = (0x20 & operationMode) == 0x20;
            bool supportPT = (0x08 & operationMode) == 0x08;
            bool supportPV = (0x04 & operationMode) == 0x04;
            bool supportPP = (0x01 & operationMode) == 0x01;

            int number = cd.Number;
            // Driver-type devices use axis 0; other devices use the node's own Axis.
            ushort axis = ViewModel.DeviceTreeVM.CurrentDevice.Type == DeviceType.Driver ? (ushort)0 : cd.Axis;
            // The PDO client is retargeted first, so the controllers' later reads from it, such as
            // ModesOfOperTx in cmController.UpdateDevice, happen after the switch.
            pdoClient.UpdateDevice(number, axis);

            cmController.UpdateDevice(number, axis, supportHM, supportPT, supportPV, supportPP);            
            csController.UpdateDevice(number, axis);
            diController.UpdateDevice(number, axis);

            hmController.UpdateDevice(number, axis, supportHM);
            ptController.UpdateDevice(number, axis, supportPT);
            pvController.UpdateDevice(number, axis, supportPV);
            ppController.UpdateDevice(number, axis, supportPP);
        }

        /// <summary>
        /// 操作模式改变事件。
        /// </summary>
        private void OnModeChanged(object sender, EventArgs e)
        {
            // Sends the mode selected in the list as an sbyte parameter of ToggleMode. When the
            // callback fires, all four mode controllers refresh their command state through the
            // dispatcher.
            pdoClient.Run(PdoAction.ToggleMode, (sbyte)cmController.GetUserInputMotionMode(), psm => 
            {
                ViewDispatcher.BegingInvoke(() => 
                {
                    hmController.UpdateCommandStatus();
                    ptController.UpdateCommandStatus();
                    pvController.UpdateCommandStatus();
                    ppController.UpdateCommandStatus();
                });
            });
        }
        
        /// <summary>
        /// 状态刷新定时器溢出回调函数。
        /// </summary>
        private void OnUpdateStatus(object sender, ElapsedEventArgs e)
        {
            // Runs on the timer's callback thread. The per-panel updates below run there too, and
            // only the enable-state work is queued through ViewDispatcher.
            if (enableRefreshStatus)
            {
                cmController.UpdateControlStatus();
                csController.UpdateControlStatus();
                diController.UpdateControlStatus();
                hmController.UpdateControlStatus();
                ptController.UpdateControlStatus();
                pvController.UpdateControlStatus();
                ppController.UpdateControlStatus();
                // 定期刷新伺服使能状态
                if (enableStatusCounter >= 4)
                {
                    // Trace: the first four ticks see counter values 0 to 3 and increment. The
                    // fifth sees 4, resets the counter and queues the refresh. At 100 ms per tick,
                    // the refresh runs about every 500 ms.
                    enableStatusCounter = 0;
                    ViewDispatcher.BegingInvoke(() => 
                    {                       
                        cmController.UpdateEnableStatus();
                        // Only the controller for the mode the drive reports updates its commands;
                        // any other mode value updates none.
                        switch ((MotionSimulatorMode)pdoClient.ModesOfOperDispRx)
                        {
                            case MotionSimulatorMode.HM:
                                hmController.UpdateCommandStatus();
                                break;
                            case MotionSimulatorMode.PT:
                                ptController.UpdateCommandStatus();
                                break;
                            case MotionSimulatorMode.PV:
                                pvController.UpdateCommandStatus();
                                break;
                            case MotionSimulatorMode.PP:
                                ppController.UpdateCommandStatus();
                                break;
                        }
                    });
                }
                else
                {
                    enableStatusCounter++;
                }
            }
        }

        /// <summary>
        /// 参数刷新定时器溢出回调函数。
        /// </summary>
        private void OnUpdateParameter(object sender, ElapsedEventArgs e)
        {
            if (enableRefreshStatus)
            {
                // Parameters are uploaded only for the mode the drive reports; any other value
                // uploads nothing on this tick.
                switch ((MotionSimulatorMode)pdoClient.ModesOfOperDispRx)
                {
                    case MotionSimulatorMode.HM:
                        hmController.Upload();
                        break;
                    case MotionSimulatorMode.PT:
                        ptController.Upload();
                        break;
                    case MotionSimulatorMode.PV:
                        pvController.Upload();
                        break;
                    case MotionSimulatorMode.PP:
                        ppController.Upload();
                        break;
                }
            }
        }
        #endregion 事件处理函数
    }
}
