/*
 * Drives the motor-control panel for the selected slave axis. It keeps a record of servo enable
 * state for each slave and axis, fills the view model's motion-mode list from the modes the slave
 * supports, and copies PDO client readings into the view model. Initialize builds the enable
 * record from the device list and must run before UpdateDevice, which indexes that record by slave
 * number and axis. While UpdateDevice rebuilds the mode list, a flag makes OnModeChanging cancel
 * every ModeChanging the view model raises. UpdateControlStatus and UpdateEnableStatus are called
 * from outside to mirror PDO state, and Suspend and ClearAlarm write to the PDO client.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Evmenex.EtherCAT.Controller
{
    public class ControlMotorController
    {
        #region 构造函数

        /// <summary>
        /// 初始化一个<see cref="ControlMotorController"/>的新实例。
        /// </summary>
        /// <param name="viewModel">控件ViewModel</param>
        public ControlMotorController(ControlMotorViewModel viewModel, PdoClient client)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            ViewModel = viewModel;
            pdoClient = client;
            // SuspendCommand can run only while the PDO client reports the drive enabled.
            // CleanAlarmCommand stays disabled until UpdateDevice sets IsCommandEnable. The view
            // learns of either change only through the RaiseCanExecuteChanged calls below.
            viewModel.SuspendCommand = new DelegateCommand(Suspend, () => pdoClient.IsEnable());
            ViewModel.CleanAlarmCommand = new DelegateCommand(ClearAlarm, () => IsCommandEnable);

            // The handler can veto a mode change through CancelEventArgs, which UpdateDevice uses
            // while it resets the mode list.
            ViewModel.ModeChanging += new EventHandler<CancelEventArgs>(OnModeChanging);

            // Keyed by slave number; the array has one slot per axis of that slave.
            isEnableMap = new Dictionary<int, bool[]>();
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取或设置<see cref="ControlMotorViewModel"/>类型的视图模型。
        /// </summary>
        public ControlMotorViewModel ViewModel { get; set; }

        /// <summary>
        /// 获取或设置当前从站号。
        /// </summary>
        public int CurrentSlaveNumber { get; set; }

        /// <summary>
        /// 获取或设置当前从站轴号。
        /// </summary>
        public ushort CurrentSlaveAxis { get; set; }

        /// <summary>
        /// 获取或设置命令在当前设备连接状态下（operational）是否可用。
        /// </summary>
        public bool IsCommandEnable { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// 重置<see cref="ControlMotorController"/>对象。
        /// </summary>
        public void Initialize(List<EtherCATDevice> devices)
        {
            // Clearing first lets Initialize run again with a new list, since Dictionary.Add
            // throws on a key that is already present; two devices with the same number in one
            // list also throw here. CurrentSlaveAxis is not reset.
            isEnableMap.Clear();
            ViewModel.EnableCommandText = "使能";
            IsCommandEnable = false;
            CurrentSlaveNumber = 0;
            foreach (var device in devices)
            {
                // A new bool array starts all false, so every axis begins as disabled and the
                // button text matches the "使能" set above.
                isEnableMap.Add(device.Number, new bool[device.Info.AxisCount]);
            }
        }

        public void UpdateDevice(int number, ushort axis, bool supportHM, bool supportPT, bool supportPV, bool supportPP)
        {
            CurrentSlaveNumber = number;
            CurrentSlaveAxis = axis;
            // Reads the cached state, not the live PDO state: true shows "断使能", false shows "使能".
            // The number must come from the Initialize list and the axis must be below that
            // device's AxisCount, or the lookup throws.
            ViewModel.EnableCommandText = isEnableMap[CurrentSlaveNumber][CurrentSlaveAxis] ? "断使能" : "使能";
            ViewModel.IsSlaveEnable = isEnableMap[CurrentSlaveNumber][CurrentSlaveAxis];
            // Commands that test IsCommandEnable, including those assigned by other controllers,
            // become executable from the first device selection onward.
            IsCommandEnable = true;
            // 按钮状态
            ViewModel.EnableCommand.RaiseCanExecuteChanged();
            ViewModel.SuspendCommand.RaiseCanExecuteChanged();
            ViewModel.EnmergencyStopCommand.RaiseCanExecuteChanged();
            ViewModel.CleanAlarmCommand.RaiseCanExecuteChanged();
            
            // 禁止加载OP后自动发送PDO到从站
            _cancelModeChange = true;
            // Modes are added in the fixed order HM, PP, PV, PT. If a slave supports PP and PV
            // only, the list becomes ["PP模式", "PV模式"].
            ViewModel.MotionModes.Clear();
            if (supportHM)
            {
                ViewModel.MotionModes.Add("HM模式");
            }
            if (supportPP)
            {
                ViewModel.MotionModes.Add("PP模式");
            }
            if (supportPV)
            {
                ViewModel.MotionModes.Add("PV模式");
            }
            if (supportPT)
            {
                ViewModel.MotionModes.Add("PT模式");
            }
            // The list holds only the supported modes, so a mode's index is its place in the list,
            // as GetUserInputMotionMode reads it back. An unknown mode selects PP.
            int modeIndex;
            // ModesOfOperTx is the mode last sent, not the mode the drive reports. A mode missing
            // from the list yields -1 from IndexOf. For example, Tx is PT while supportPT is
            // false.
            switch ((MotionSimulatorMode)pdoClient.ModesOfOperTx)
            {
                case MotionSimulatorMode.HM:
                    modeIndex = ViewModel.MotionModes.IndexOf("HM模式"); break;
                case MotionSimulatorMode.PP:
                    modeIndex = ViewModel.MotionModes.IndexOf("PP模式"); break;
                case MotionSimulatorMode.PT:
                    modeIndex = ViewModel.MotionModes.IndexOf("PT模式"); break;
                case MotionSimulatorMode.PV:
                    modeIndex = ViewModel.MotionModes.IndexOf("PV模式"); break;
                default:
                    modeIndex = ViewModel.MotionModes.IndexOf("PP模式"); break;
            }
            ViewModel.ResetMode(modeIndex);
            // The flag is cleared only after ResetMode, so user mode changes made later are not
            // cancelled.
            _cancelModeChange = false;
        }

        private void OnModeChanging(object sender, CancelEventArgs e)
        {
            // The flag is true only between the set before MotionModes.Clear and the reset after
            // ResetMode in UpdateDevice.
            e.Cancel = _cancelModeChange;
        }

        /// <summary>
        /// 获取操作模式。
        /// </summary>
        /// <returns>所选的输入的控制律模式</returns>
        public MotionSimulatorMode GetUserInputMotionMode()
        {
            // ElementAtOrDefault gives null for an index outside the list, such as -1 or any index
            // into an empty list, and that null falls to None. The case strings must match those
            // added in UpdateDevice.
            switch (ViewModel.MotionModes.ElementAtOrDefault(ViewModel.CurrentModeIndex))
            {
                case "HM模式":
                    return MotionSimulatorMode.HM;
                case "PP模式":
                    return MotionSimulatorMode.PP;
                case "PV模式":
                    return MotionSimulatorMode.PV;
                case "PT模式":
                    return MotionSimulatorMode.PT;
                default:
                    return MotionSimulatorMode.None;
            }
        }

        /// <summary>
        /// 用当前状态更新<see cref="ControlMotorViewModel"/>的属性。
        /// </summary>
        public void UpdateControlStatus()
        {
            // This skips the update before Initialize, or when the current number is not in the
            // device list. After Initialize the number is 0 until UpdateDevice runs.
            if (!isEnableMap.ContainsKey(CurrentSlaveNumber))
            {
                return;
            }

            // CurrentMode shows the mode the drive reports. The switch below uses the mode
            // selected in the list.
            ViewModel.CurrentMode = (MotionSimulatorMode)pdoClient.ModesOfOperDispRx;
            ViewModel.SlaveMode = Operation.GetStatusString(SlaveStatusManager.Default.GetSlaveStatus(CurrentSlaveNumber));
            ViewModel.AxisState = ReadAxisState();
            // While the drive is enabled, HM and PP allow the mode only once the target is
            // reached. PV and PT allow it at a zero command target or during an emergency stop. A
            // None selection leaves the flag as it was. While the drive is disabled, the mode is
            // always allowed.
            if (pdoClient.IsEnable())
            {
                switch (GetUserInputMotionMode())
                {
                    case MotionSimulatorMode.HM:
                    case MotionSimulatorMode.PP:
                        ViewModel.IsCurrentModeEnable = pdoClient.IsArriveTarget();
                        break;
                    case MotionSimulatorMode.PV:
                    case MotionSimulatorMode.PT:
                        ViewModel.IsCurrentModeEnable = pdoClient.IsCommandTargetZero() || pdoClient.IsEnmergencyStop();
                        break;
                }
            }
            else
            {
                ViewModel.IsCurrentModeEnable = true;
            }
        }



        /// <summary>
        /// 读取轴状态。
        /// </summary>
        /// <returns>读取得到的轴状态</returns>
        private AxisState ReadAxisState()
        {
            // A fault wins over enable, so a drive that is both faulted and enabled reports Fault.
            if (pdoClient.IsFault())
            {
                return AxisState.Fault;
            }

            if (pdoClient.IsEnable())
            {
                return AxisState.Enable;
            }

            return AxisState.Disable;
        }

        /// <summary>
        /// 用当前状态更新<see cref="ControlMotorViewModel"/>的属性。
        /// </summary>
        public void UpdateEnableStatus()
        {
            // This writes the live enable state into the cache used by UpdateDevice. The current
            // slave and axis must be in the map. Only SuspendCommand is re-evaluated, because the
            // other commands depend on IsCommandEnable, which this method does not change.
            isEnableMap[CurrentSlaveNumber][CurrentSlaveAxis] = pdoClient.IsEnable();
            ViewModel.EnableCommandText = isEnableMap[CurrentSlaveNumber][CurrentSlaveAxis] ? "断使能" : "使能";
            ViewModel.IsSlaveEnable = isEnableMap[CurrentSlaveNumber][CurrentSlaveAxis];
            ViewModel.SuspendCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 暂停运行。
        /// </summary>
        public void Suspend()
        {
            // Writes the control word directly to the PDO client, without going through Run.
            pdoClient.ControlWordTx = 0x010F;
        }

        /// <summary>
        /// 清除报警。
        /// </summary>
        public void ClearAlarm()
        {
            // When the ClearAlarm action's callback fires, UpdateEnableStatus is queued through
            // ViewDispatcher.BegingInvoke, so the enable cache and button text are refreshed
            // there.
            pdoClient.Run(PdoAction.ClearAlarm, (psm) =>
            {
                ViewDispatcher.BegingInvoke(() =>
                {
                    UpdateEnableStatus();
                });
            });
        }

        #endregion

        #region 字段

        private readonly Dictionary<int, bool[]> isEnableMap;

        private PdoClient pdoClient;

        /// <summary>
        /// Set only for the length of the mode-list rebuild in UpdateDevice.
        /// </summary>
        private bool _cancelModeChange;

        #endregion
    }
}
