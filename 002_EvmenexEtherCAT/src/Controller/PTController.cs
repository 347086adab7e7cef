/*
 * Connects the PT view model to EtherCAT slaves. Initialize builds, for each device, a buffer set
 * covering nine objects per axis, and UpdateDevice selects a slave and axis and uploads their
 * values into the view model. An edit in the view model is checked against the slave's object
 * dictionary, downloaded as a single object, and then broadcast through the registered
 * MotionSimulatorController; broadcasts from other senders are written back into this controller's
 * buffers. Target torque and the control word go through the PdoClient instead of object
 * downloads. Initialize must run before UpdateDevice or any edit handler, because those index the
 * maps by the current slave number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// 统一模式控制器
    /// </summary>
    public class PTController
    {
        /// <summary>
        /// Per-device SlaveData keyed by device number. It holds the raw byte buffers that uploads
        /// fill and downloads send.
        /// </summary>
        private Dictionary<int, SlaveData> dataMap;
        private PdoClient pdoClient;
        /// <summary>
        /// One flag per axis for each device, set once UpdateDevice has uploaded that axis. The
        /// array length equals the device's AxisCount, so an axis at or above it throws.
        /// </summary>
        private Dictionary<int, bool[]> isLoadedMap;
        /// <summary>
        /// Maps a view model property name to its object index and subindex. Only properties listed
        /// here are checked in OnPropertyValidating, so MotorRunningDirection is never validated.
        /// </summary>
        private Dictionary<string, Tuple<ushort, byte>> viewModelIndexMap;
        /// <summary>
        /// Event hub set by RegisterSlaveObjectDataChanged. While it is null, changes made here are
        /// not broadcast.
        /// </summary>
        private MotionSimulatorController provider;

        /// <summary>
        /// 初始化统一模式控制器的新实例
        /// </summary>
        /// <param name="viewModel">统一模式视图模型</param>
        /// <param name="client">PDO 客户端</param>
        public PTController(PTViewModel viewModel, PdoClient client)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            this.pdoClient = client;
            this.ViewModel = viewModel;
            // The CanExecute predicates are re-queried only when UpdateCommandStatus or
            // DisableCommandStatus raise CanExecuteChanged. Locate also requires the drive to
            // report enabled through pdoClient.IsEnable().
            this.ViewModel.LocateCommand = new DelegateCommand(Locate, () => this.IsCommandEnable && pdoClient.IsEnable());
            this.ViewModel.DownloadCommand = new DelegateCommand(Download, () => this.IsCommandEnable);
            this.dataMap = new Dictionary<int, SlaveData>();
            this.isLoadedMap = new Dictionary<int, bool[]>();
            this.viewModelIndexMap = new Dictionary<string, Tuple<ushort, byte>>();
            // Validating runs before a value is stored and can cancel it. Changed runs after a
            // value is stored and downloads it.
            this.ViewModel.PropertyValidating += OnPropertyValidating;
            this.ViewModel.PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// 获取或设置统一模式视图模型
        /// </summary>
        public PTViewModel ViewModel
        {
            get; set;
        }

        /// <summary>
        /// 获取或设置当前从站号
        /// </summary>
        public int CurrentSlaveNumber
        {
            // Key into dataMap and isLoadedMap. Initialize resets it to 0, and UpdateDevice
            // changes it.
            get; set;
        }

        /// <summary>
        /// 获取或设置当前轴
        /// </summary>
        public ushort CurrentSlaveAxis
        {
            get; set;
        }

        /// <summary>
        /// 获取或设置命令使能
        /// </summary>
        public bool IsCommandEnable
        {
            // Gates both commands. It is true only while the PDO output mode is PT, as set in
            // UpdateCommandStatus.
            get; set;
        }

        /// <summary>
        /// Subscribes to the hub's change event and keeps the hub so local edits can be raised
        /// through it. Calling this twice subscribes the handler twice.
        /// </summary>
        public void RegisterSlaveObjectDataChanged(MotionSimulatorController controller)
        {
            controller.SlaveObjectValueChanged += OnSlaveObjectValueChanged;
            provider = controller;
        }

        private void OnSlaveObjectValueChanged(object sender, SlaveObjectValueChangedEventArgs e)
        {
            // This controller raises events with itself as sender, so its own downloads are not
            // applied a second time.
            if (sender == this)
            {
                return;
            }

            // Incoming values are always stored into the currently selected slave's data. Nothing
            // happens before Initialize, or when the current number is not a known device.
            if (this.dataMap.ContainsKey(CurrentSlaveNumber))
            {
                // Only subindex 0 of these seven objects is mirrored. Other indices, including
                // target torque 0x6071, are ignored here.
                if (e.Index == 0x607E && e.SubIndex == 0)
                {
                    this.RefreshMotorRunningDirection(e.Axis, e.Value);
                }
                else if (e.Index == 0x6087 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.TorqueSlope = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6085 && e.SubIndex == 0) {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.EnmergencyStopSlope = Model.GetValueString(i, d, NumberStyles.Number);
                    }); 
                }
                else if (e.Index == 0x6072 && e.SubIndex == 0) {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxTorqueLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    }); 
                }
                else if (e.Index == 0x607F && e.SubIndex == 0) {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxSpeedLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    }); 
                }
                else if (e.Index == 0x6073 && e.SubIndex == 0) {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxCurrentLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    }); 
                }
                else if (e.Index == 0x6080 && e.SubIndex == 0) {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MotorSpeedLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    }); 
                }
            }
        }

        /// <summary>
        /// Stores the broadcast direction buffer for any axis, but changes the view only when that
        /// axis is the current one.
        /// </summary>
        private void RefreshMotorRunningDirection(int axis, byte[] buffer)
        {
            var sd = this.dataMap[CurrentSlaveNumber];
            var info = ControllerUtil.GetSlaveInfo(sd);
            var index = Operation.CreateIndex(0x607E, 0x00, axis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                sd.DataDictionary[index] = buffer;
                if (axis == CurrentSlaveAxis)
                {
                    // The masked value is at least 0b1000_0000 exactly when bit 7 is set. For
                    // example, 0xE0 gives 1 and 0x60 gives 0.
                    var value = (Model.GetValueInt(info.ObjectDictionary[index], sd.DataDictionary[index]) & 0b1110_0000) >= 0b1000_0000 ? 1 : 0;
                    // Assigns only when the value differs, so an unchanged direction raises no
                    // PropertyChanged.
                    if(ViewModel.MotorRunningDirection != value)
                    {
                        ViewModel.MotorRunningDirection = value;
                    }
                }
            }
        }

        /// <summary>
        /// Generic form of RefreshMotorRunningDirection. The buffer is stored for any axis the
        /// dictionary knows, and the action formats it into the view only when that axis is the
        /// current one.
        /// </summary>
        private void Refresh(int axis, ushort index, byte subIndex, byte[] buffer, Action<SlaveObject, byte[]> action)
        {
            var sd = this.dataMap[CurrentSlaveNumber];
            var info = ControllerUtil.GetSlaveInfo(sd);
            var i = Operation.CreateIndex(index, subIndex, axis);
            if (info.ObjectDictionary.ContainsKey(i))
            {
                // Stores the caller's array reference itself, so later writes to that array by the
                // sender show up here too.
                sd.DataDictionary[i] = buffer;
                if (axis == CurrentSlaveAxis)
                {
                    action(info.ObjectDictionary[i], sd.DataDictionary[i]);
                }
            }
        }


        /// <summary>
        /// Sends a value this controller just downloaded to every subscriber of the hub, with this
        /// controller as sender so that OnSlaveObjectValueChanged skips it.
        /// </summary>
        private void NotifySlaveObjectValueChanged(int axis, ushort index, byte subIndex, byte[] buffer)
        {
            if(provider != null)
            {
                SlaveObjectValueChangedEventArgs arg = new SlaveObjectValueChangedEventArgs();
                arg.Axis = axis;
                arg.Index = index;
                arg.SubIndex = subIndex;
                arg.Value = buffer;
                provider.RaiseSlaveObjectValueChanged(this, arg);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize(List<EtherCATDevice> devices)
        {
            // Clearing first lets Initialize be called again without viewModelIndexMap.Add
            // throwing on duplicate keys. Two devices with the same Number still throw from
            // dataMap.Add.
            this.dataMap.Clear();
            this.isLoadedMap.Clear();
            this.viewModelIndexMap.Clear();
            this.CurrentSlaveNumber = 0;
            this.CurrentSlaveAxis = 0;
            this.IsCommandEnable = false;
            foreach (var device in devices)
            {
                List<uint> indices = new List<uint>();
                // Each axis adds the same nine object indices. A device with AxisCount 2 therefore
                // gets 18 entries, and Upload and Download walk all of them.
                for (var index = 0; index < device.Info.AxisCount; index++)
                {
                    indices.Add(Operation.CreateIndex(0x6041, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x6071, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x6087, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x6085, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x6072, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x607F, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x6073, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x6080, 0x00, index));
                    indices.Add(Operation.CreateIndex(0x607E, 0x00, index));
                }
                // The buffers for every axis of the device live in this one SlaveData, keyed by
                // the combined index values.
                var data = device.Info.CreateData(indices);
                data.Number = device.Number;
                this.dataMap.Add(device.Number, data);

                // Every axis starts as not yet loaded. UpdateDevice sets the flag after its first
                // upload.
                var axisLoaded = new bool[device.Info.AxisCount];
                Array.Clear(axisLoaded, 0, axisLoaded.Length);
                this.isLoadedMap.Add(device.Number, axisLoaded);
            }
            // Target torque is listed only so its input is validated against object 0x6071.
            // OnPropertyChanged writes it through the PDO, not as an object download.
            viewModelIndexMap.Add(nameof(PTViewModel.TargetTorque), Tuple.Create<ushort, byte>(0x6071, 0x00));
            viewModelIndexMap.Add(nameof(PTViewModel.TorqueSlope), Tuple.Create<ushort, byte>(0x6087, 0x00));
            viewModelIndexMap.Add(nameof(PTViewModel.EnmergencyStopSlope), Tuple.Create<ushort, byte>(0x6085, 0x00));
            viewModelIndexMap.Add(nameof(PTViewModel.MaxTorqueLimit), Tuple.Create<ushort, byte>(0x6072, 0x00));
            viewModelIndexMap.Add(nameof(PTViewModel.MaxSpeedLimit), Tuple.Create<ushort, byte>(0x607F, 0x00));
            viewModelIndexMap.Add(nameof(PTViewModel.MaxCurrentLimit), Tuple.Create<ushort, byte>(0x6073, 0x00));
            viewModelIndexMap.Add(nameof(PTViewModel.MotorSpeedLimit), Tuple.Create<ushort, byte>(0x6080, 0x00));
        }

        /// <summary>
        /// 更改设备和轴
        /// </summary>
        /// <param name="number">设备号</param>
        /// <param name="axis">轴</param>
        public void UpdateDevice(int number, ushort axis, bool supportPT)
        {
            // Reselecting the current pair does nothing. Directly after Initialize, which sets
            // both to 0, UpdateDevice(0, 0, …) therefore returns without uploading.
            if (CurrentSlaveNumber == number && CurrentSlaveAxis == axis)
            {
                return;
            }

            this.ViewModel.IsSupport = supportPT;
            this.CurrentSlaveNumber = number;
            this.CurrentSlaveAxis = axis;
            // Throws KeyNotFoundException for an unknown device number and
            // IndexOutOfRangeException for an axis at or above AxisCount.
            if (isLoadedMap[number][axis])
            {
                Upload();
            }
            else
            {
                Upload();
                isLoadedMap[number][axis] = true;
            }
            // Refreshes command availability for the new selection, then the labels.
            UpdateCommandStatus();
            RefreshParameterTitle(axis);
        }

        private void RefreshParameterTitle(int axisIndex)
        {
            // Labels show the index shifted by 0x800 per axis. For axis 1 this gives 0x6071 +
            // 0x800 = 0x6871, displayed as "6871-00h".
            ViewModel.TargetTorqueTitle = string.Format("目标转矩（{0:X4}-00h）：", 0x6071 + 0x800 * axisIndex);
            ViewModel.TorqueSlopeTitle = string.Format("转矩斜率（{0:X4}-00h）：", 0x6087 + 0x800 * axisIndex);
            ViewModel.EnmergencyStopSlopeTitle = string.Format("急停斜率（{0:X4}-00h）：", 0x6085 + 0x800 * axisIndex);
            ViewModel.MaxTorqueLimitTitle = string.Format("最大转矩限制（{0:X4}-00h）：", 0x6072 + 0x800 * axisIndex);
            ViewModel.MaxSpeedLimitTitle = string.Format("最大速度限制（{0:X4}-00h）：", 0x607F + 0x800 * axisIndex);
            ViewModel.MotorSpeedLimitTitle = string.Format("电机速度限制（{0:X4}-00h）：", 0x6080 + 0x800 * axisIndex);
            ViewModel.MaxCurrentLimitTitle = string.Format("最大电流限制（{0:X4}-00h）：", 0x6073 + 0x800 * axisIndex);
            ViewModel.MotorRunningDirectionTitle = string.Format("电机运行方向（{0:X4}-00h）：", 0x607E + 0x800 * axisIndex);
        }

        /// <summary>
        /// 更新控制信息
        /// </summary>
        public void UpdateControlStatus()
        {
            var status = this.pdoClient.StatusWordRx;
            // The target-reached bit 0x0400 counts only while the displayed mode is PT. In any
            // other mode ArrivalTarget is forced to false.
            if ((MotionSimulatorMode)this.pdoClient.ModesOfOperDispRx == MotionSimulatorMode.PT) {
                this.ViewModel.ArrivalTarget = (status & 0x0400) == 0x0400;
            } else {
                this.ViewModel.ArrivalTarget = false;
            }
            // Internal limit and fault are read from status word bits 0x0800 and 0x0008 whatever
            // the mode. The direction can be edited only while the drive is not enabled.
            this.ViewModel.InternalLimit = (status & 0x800) == 0x800;
            this.ViewModel.Fault = (status & 0x08) == 0x08;
            this.ViewModel.IsMotorRunningDirectionEnable = !this.pdoClient.IsEnable();
        }

        /// <summary>
        /// 更新命令状态
        /// </summary>
        public void UpdateCommandStatus()
        {
            // Commands and the selected state follow the requested output mode, not the displayed
            // mode used in UpdateControlStatus.
            this.IsCommandEnable = (MotionSimulatorMode)this.pdoClient.ModesOfOperTx == MotionSimulatorMode.PT;
            this.ViewModel.IsSelected = (MotionSimulatorMode)this.pdoClient.ModesOfOperTx == MotionSimulatorMode.PT;
            this.ViewModel.LocateCommand.RaiseCanExecuteChanged();
            this.ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            this.ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 设置为不可用
        /// </summary>
        public void DisableCommandStatus()
        {
            // Leaves IsSelected untouched and only blocks the commands.
            this.IsCommandEnable = false;
            this.ViewModel.LocateCommand.RaiseCanExecuteChanged();
            this.ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            this.ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 上载参数
        /// </summary>
        public void Upload()
        {
            // Does nothing before Initialize or for an unknown slave number.
            if (this.dataMap.ContainsKey(CurrentSlaveNumber))
            {
                // Turning validation off stops the property assignments below from going to
                // OnPropertyChanged and being downloaded back.
                this.ViewModel.EnableValidate = false;
                SlaveData data = this.dataMap[CurrentSlaveNumber];
                var info = ControllerUtil.GetSlaveInfo(data);
                // upload data
                foreach (var kv in data.DataDictionary)
                {
                    // Reads every object of every axis of the slave into its buffer, not only the
                    // current axis.
                    var result = Model.UploadObjectEx(info.ObjectDictionary[kv.Key], CurrentSlaveNumber, kv.Value);
                    // On the first failed upload the view keeps its old values. Validation is
                    // re-enabled before returning, so later edits are still downloaded.
                    if (result.IsWin32Error)
                    {
                        this.ViewModel.EnableValidate = true;
                        return;
                    }
                }
                // Target torque is taken from the PDO output value, not from the uploaded object.
                this.ViewModel.TargetTorque = this.pdoClient.TargetTorqueTx.ToString();
                uint index = Operation.CreateIndex(0x6087, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    this.ViewModel.TorqueSlope = Model.GetValueString(info.ObjectDictionary[index], data.DataDictionary[index], NumberStyles.Number);
                }
                index = Operation.CreateIndex(0x6085, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    this.ViewModel.EnmergencyStopSlope = Model.GetValueString(info.ObjectDictionary[index], data.DataDictionary[index], NumberStyles.Number);
                }
                index = Operation.CreateIndex(0x6072, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    this.ViewModel.MaxTorqueLimit = Model.GetValueString(info.ObjectDictionary[index], data.DataDictionary[index], NumberStyles.Number);
                }
                index = Operation.CreateIndex(0x607F, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    this.ViewModel.MaxSpeedLimit = Model.GetValueString(info.ObjectDictionary[index], data.DataDictionary[index], NumberStyles.Number);
                }
                index = Operation.CreateIndex(0x6073, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    this.ViewModel.MaxCurrentLimit = Model.GetValueString(info.ObjectDictionary[index], data.DataDictionary[index], NumberStyles.Number);
                }
                index = Operation.CreateIndex(0x6080, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    this.ViewModel.MotorSpeedLimit = Model.GetValueString(info.ObjectDictionary[index], data.DataDictionary[index], NumberStyles.Number);
                }
                index = Operation.CreateIndex(0x607E, 0x00, CurrentSlaveAxis);
                if (info.ObjectDictionary.ContainsKey(index))
                {
                    var value = Model.GetValueInt(info.ObjectDictionary[index], data.DataDictionary[index]);
                    // The raw byte becomes 1 when bit 7 is set and 0 otherwise. For example, 0xA0
                    // gives 1.
                    this.ViewModel.MotorRunningDirection = ((value & 0b1110_0000) >= 0b1000_0000) ? 1 : 0;
                }
                this.ViewModel.EnableValidate = true;
            }
        }

        /// <summary>
        /// 下载参数
        /// </summary>
        public void Download()
        {
            // Unlike Upload, this indexes dataMap directly, so an unknown slave number throws
            // KeyNotFoundException.
            this.ViewModel.EnableValidate = false;
            SlaveData data = this.dataMap[CurrentSlaveNumber];
            var info = ControllerUtil.GetSlaveInfo(data);
            // download target torque
            DownloadTargetTorque();
            uint index = Operation.CreateIndex(0x6087, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(info.ObjectDictionary[index], this.ViewModel.TorqueSlope, data.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6085, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(info.ObjectDictionary[index], this.ViewModel.EnmergencyStopSlope, data.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6072, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(info.ObjectDictionary[index], this.ViewModel.MaxTorqueLimit, data.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x607F, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(info.ObjectDictionary[index], this.ViewModel.MaxSpeedLimit, data.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6073, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(info.ObjectDictionary[index], this.ViewModel.MaxCurrentLimit, data.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6080, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(info.ObjectDictionary[index], this.ViewModel.MotorSpeedLimit, data.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x607E, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                // Direction 0 is written as 0x00; any other value is written as 0xE0, which Upload
                // reads back as 1.
                var value = this.ViewModel.MotorRunningDirection == 0 ? 0b0000_0000 : 0b1110_0000;
                Model.SetValueInt(info.ObjectDictionary[index], value, data.DataDictionary[index]);
            }
            // download data
            foreach (var kv in data.DataDictionary)
            {
                // Sends the buffers of every axis of the slave. Only the current axis's buffers
                // were refreshed from the view above. Nothing is broadcast to other controllers.
                Model.DownloadObjectEx(info.ObjectDictionary[kv.Key], CurrentSlaveNumber, kv.Value);
            }
            this.ViewModel.EnableValidate = true;
        }

        /// <summary>
        /// 定位
        /// </summary>
        public void Locate()
        {
            // Writes 0x0F, bits 0 to 3 set, into the output control word. The PDO client transmits
            // it; no object download is made.
            this.pdoClient.ControlWordTx = 0x0f;
        }

        private void OnPropertyValidating(object sender, PropertyValidatingEventArgs e)
        {
            // Properties outside the map are always accepted.
            if(this.viewModelIndexMap.ContainsKey(e.PropertyName))
            {
                var sd = this.dataMap[CurrentSlaveNumber];
                var tuple = this.viewModelIndexMap[e.PropertyName];
                uint index = Operation.CreateIndex(tuple.Item1, tuple.Item2, CurrentSlaveAxis);
                
                // A rejected value sets CancelChanged, so the view model keeps its old value and
                // OnPropertyChanged does not fire for it. NewValue is cast to string, so a
                // non-string value throws InvalidCastException.
                e.CancelChanged = !ControllerUtil.Validate(sd, (string)e.NewValue, index);
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Bulk fills from Upload and Download leave validation off, so only user edits and
            // other direct assignments reach the downloads below.
            if(!ViewModel.EnableValidate)
            {
                return;
            }
            // Each case downloads just the one changed object and broadcasts it. Target torque is
            // the exception: it only updates the PDO output.
            switch (e.PropertyName)
            {
                case nameof(PTViewModel.TargetTorque):
                    DownloadTargetTorque();
                    break;
                case nameof(PTViewModel.TorqueSlope):
                    DownloadAndNotify(this.dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6087, 0x00, ViewModel.TorqueSlope);
                    break;
                case nameof(PTViewModel.EnmergencyStopSlope):
                    DownloadAndNotify(this.dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6085, 0x00, ViewModel.EnmergencyStopSlope);
                    break;
                case nameof(PTViewModel.MaxTorqueLimit):
                    DownloadAndNotify(this.dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6072, 0x00, ViewModel.MaxTorqueLimit);
                    break;
                case nameof(PTViewModel.MaxSpeedLimit):
                    DownloadAndNotify(this.dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x607F, 0x00, ViewModel.MaxSpeedLimit);
                    break;
                case nameof(PTViewModel.MaxCurrentLimit):
                    DownloadAndNotify(this.dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6073, 0x00, ViewModel.MaxCurrentLimit);
                    break;
                case nameof(PTViewModel.MotorSpeedLimit):
                    DownloadAndNotify(this.dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6080, 0x00, ViewModel.MotorSpeedLimit);
                    break;
                case nameof(PTViewModel.MotorRunningDirection):
                    DownloadMotorRunningDirection();
                    break;
                default:
                    break;
            }
        }

        private void DownloadTargetTorque()
        {
            // Text that does not parse as a 16-bit signed integer, such as "40000" or an empty
            // string, leaves the previous PDO target torque unchanged.
            if (short.TryParse(ViewModel.TargetTorque, out var value)) {
                this.pdoClient.TargetTorqueTx = value;
            }
        }

        private void DownloadMotorRunningDirection()
        {
            var sd = this.dataMap[CurrentSlaveNumber];
            var info = ControllerUtil.GetSlaveInfo(sd);
            var index = Operation.CreateIndex(0x607E, 0x00, CurrentSlaveAxis);
            if (info.ObjectDictionary.ContainsKey(index))
            {
                // Uses the same 0x00 or 0xE0 encoding as Download, then writes, downloads and
                // broadcasts only this object.
                var value = ViewModel.MotorRunningDirection == 0 ? 0b0000_0000 : 0b1110_0000;
                Model.SetValueInt(info.ObjectDictionary[index], value, sd.DataDictionary[index]);
                Model.DownloadObjectEx(info.ObjectDictionary[index], CurrentSlaveNumber, sd.DataDictionary[index]);
                NotifySlaveObjectValueChanged(CurrentSlaveAxis, 0x607E, 0x00, sd.DataDictionary[index]);
            }
        }

        /// <summary>
        /// The key is built from the axis argument, but the broadcast uses CurrentSlaveAxis. Every
        /// caller here passes CurrentSlaveAxis, so the two match.
        /// </summary>
        private void DownloadAndNotify(SlaveData sd, int axis, ushort index, byte subIndex, string value) {
            var info = ControllerUtil.GetSlaveInfo(sd);
            uint key = Operation.CreateIndex(index, subIndex, axis);
            if (info.ObjectDictionary.ContainsKey(key))
            {
                Model.SetValueString(info.ObjectDictionary[key], value, sd.DataDictionary[key]);
                Model.DownloadObjectEx(info.ObjectDictionary[key], sd.Number, sd.DataDictionary[key]);
                // The broadcast buffer is the same array that was just downloaded, and receivers
                // store that reference.
                NotifySlaveObjectValueChanged(CurrentSlaveAxis, index, subIndex, sd.DataDictionary[key]);
            }
        }
    }
}
