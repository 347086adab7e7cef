/*
 * Runs the velocity-mode (PV) page for EtherCAT slaves. It keeps a per-slave cache of object
 * dictionary values, copies them between the PVViewModel form and the drive, and sends run and
 * stop commands through the PdoClient. Initialize must run first to build the caches. UpdateDevice
 * then selects a slave and axis and uploads its values. Each edited field is validated, downloaded
 * on its own, and broadcast through the MotionSimulatorController. Changes broadcast by other
 * listeners come back through OnSlaveObjectValueChanged into the same cache. The shared
 * ViewModel.EnableValidate flag stops bulk fills in Upload and Download from setting off per-field
 * downloads.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.Properties;
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// All lookups into dataMap use CurrentSlaveNumber, so nearly every method except Initialize
    /// needs a selected, initialized slave. Otherwise the dictionary indexer throws
    /// KeyNotFoundException.
    /// </summary>
    public class PVController
    {
        /// <summary>
        /// Cached object values per slave, keyed by device number and built in Initialize. Each
        /// SlaveData holds one buffer for every requested index on every axis, so reads and writes
        /// for the selected axis pick out their own entries.
        /// </summary>
        private Dictionary<int, SlaveData> dataMap;
        /// <summary>
        /// Motion mode remembered for each (slave number, axis) pair. Initialize does not clear it,
        /// so saved modes survive a re-initialization.
        /// </summary>
        private Dictionary<AxisKey, int> pvConfigMap;
        /// <summary>
        /// Carries the cyclic values: control word, target velocity, status word and the operation
        /// modes read by the status methods.
        /// </summary>
        private PdoClient pdoClient;
        /// <summary>
        /// One flag per axis of each device, all false after Initialize. UpdateDevice sets an
        /// axis's flag after its first upload.
        /// </summary>
        private Dictionary<int, bool[]> isLoadedMap;
        /// <summary>
        /// Key为ViewModel属性名，Item1为索引，Item2子索引。
        /// </summary>
        private Dictionary<string, Tuple<ushort, byte>> viewModelIndexMap;
        /// <summary>
        /// Set by RegisterSlaveObjectDataChanged. While it is null, NotifySlaveObjectValueChanged
        /// does nothing, so edits are downloaded but not broadcast.
        /// </summary>
        private MotionSimulatorController provider;
        /// <summary>
        /// Wires commands and view model events before any data exists. Handlers that index dataMap
        /// must not fire before Initialize has added the selected slave.
        /// </summary>
        public PVController(PVViewModel viewModel, PdoClient client)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }
            pdoClient = client;
            ViewModel = viewModel;
            // Run, CW and CCW need both PV as the commanded mode (IsCommandEnable) and an enabled
            // drive. IsCommandEnable raises no change event, so UpdateCommandStatus and
            // DisableCommandStatus must call RaiseCanExecuteChanged to refresh the buttons.
            ViewModel.RunCommand = new DelegateCommand(Run, () => IsCommandEnable && pdoClient.IsEnable());
            ViewModel.CWCommand = new DelegateCommand(CW, () => IsCommandEnable && pdoClient.IsEnable());
            ViewModel.CCWCommand = new DelegateCommand(CCW, () => IsCommandEnable && pdoClient.IsEnable());
            // StopCW and Download only need IsCommandEnable, so they stay usable while the drive
            // is not enabled.
            ViewModel.StopCWCommand = new DelegateCommand(StopCW, () => IsCommandEnable);
            ViewModel.DownloadCommand = new DelegateCommand(Download, () => IsCommandEnable);
            dataMap = new Dictionary<int, SlaveData>();
            isLoadedMap = new Dictionary<int, bool[]>();
            pvConfigMap = new Dictionary<AxisKey, int>();
            viewModelIndexMap = new Dictionary<string, Tuple<ushort, byte>>();
            // Validation runs before a property changes and can cancel it. OnPropertyChanged then
            // downloads the accepted value.
            ViewModel.PropertyValidating += OnPropertyValidating;
            ViewModel.PropertyChanged += OnPropertyChanged;
        }

        public PVViewModel ViewModel { get; set; }

        /// <summary>
        /// Selects which SlaveData in dataMap every read, write and refresh uses. It is 0 after
        /// Initialize.
        /// </summary>
        public int CurrentSlaveNumber { get; set; }

        /// <summary>
        /// Selects which axis's dictionary entries are shown and written. Events for other axes
        /// only update the cache.
        /// </summary>
        public ushort CurrentSlaveAxis { get; set; }

        /// <summary>
        /// Mirrors whether the commanded operation mode is PV. It is set by UpdateCommandStatus and
        /// cleared by Initialize and DisableCommandStatus.
        /// </summary>
        public bool IsCommandEnable { get; set; }

        /// <summary>
        /// Subscribes to value changes from other pages and keeps the controller for outgoing
        /// notifications. Calling this twice subscribes twice, so each event would then be handled
        /// twice.
        /// </summary>
        public void RegisterSlaveObjectDataChanged(MotionSimulatorController controller)
        {
            controller.SlaveObjectValueChanged += OnSlaveObjectValueChanged;
            provider = controller;
        }


        /// <summary>
        /// Applies a value changed elsewhere to the selected slave's cache. Only sub-index 0 of the
        /// nine parameters and the direction object is handled; other indexes are ignored. The
        /// event carries no slave number, so the buffer is always written into the current slave's
        /// data.
        /// </summary>
        private void OnSlaveObjectValueChanged(object sender, SlaveObjectValueChangedEventArgs e)
        {
            // Skips events whose sender is this instance. NotifySlaveObjectValueChanged passes
            // this as the sender, so the controller does not re-apply its own downloads.
            if (sender == this)
            {
                return;
            }
            // Before Initialize, or for a slave number that was never added, there is no cache to
            // update, so the event is dropped.
            if (dataMap.ContainsKey(CurrentSlaveNumber))
            {
                // The direction object is shown as a 0/1 choice rather than a number string, so it
                // needs its own decoding instead of the Refresh path.
                if (e.Index == 0x607E && e.SubIndex == 0)
                {
                    RefreshMotorRunningDirection(e.Axis, e.Value);
                    return;
                }
                if (e.Index == 0x6083 && e.SubIndex == 0)
                {
                    // Each lambda formats the stored bytes with the entry's description and puts
                    // the text in the matching view model field. Refresh only calls it for the
                    // selected axis.
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.Acceleration = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x6084 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.Deceleration = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x6085 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.EnmergencyStopDeceleration = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x60C5 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxAccelerationLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x607F && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxSpeedLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x60C6 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxDecelerationLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x6080 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MotorSpeedLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x6067 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.InPlaceWindow = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
                if (e.Index == 0x6068 && e.SubIndex == 0)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.InPlaceWindowTime = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                    return;
                }
            }
        }
        /// <summary>
        /// Caches the direction buffer for any axis of the current slave. For the selected axis it
        /// also decodes the value to 0 or 1 in the same way Upload does.
        /// </summary>
        private void RefreshMotorRunningDirection(int axis, byte[] buffer)
        {
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation info = ControllerUtil.GetSlaveInfo(sd);
            uint dictIndex = Operation.CreateIndex(0x607E, 0, axis);
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                // Stores the event's array reference itself, so later changes to that array show
                // up in the cache.
                sd.DataDictionary[dictIndex] = buffer;
                if (axis == CurrentSlaveAxis)
                {
                    int value = Model.GetValueInt(info.ObjectDictionary[dictIndex], sd.DataDictionary[dictIndex]);
                    // Masking with 0xE0 and comparing with 0x80 gives 1 exactly when bit 7 is set.
                    // For example, 0xE0 gives 1, 0x80 gives 1, and 0x40 or 0x00 gives 0.
                    int newValue = (value & 0xE0) >= 0x80 ? 1 : 0;
                    // Assigns only on a real change, so an equal value never reaches the setter
                    // and cannot set off DownloadMotorRunningDirection through OnPropertyChanged.
                    if (ViewModel.MotorRunningDirection != newValue)
                    {
                        ViewModel.MotorRunningDirection = newValue;
                    }
                }
            }
        }
        /// <summary>
        /// Shared path for numeric parameters. It locates the entry for index, sub-index and axis
        /// in the current slave. If the slave's dictionary lacks that entry, nothing happens.
        /// </summary>
        private void Refresh(int axis, ushort index, byte subIndex, byte[] buffer, Action<SlaveObject,byte[]> action)
        {
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation info = ControllerUtil.GetSlaveInfo(sd);
            uint dictIndex = Operation.CreateIndex(index, subIndex, axis);
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                // The cache is updated even when the axis is not selected, so a later UpdateDevice
                // or Download for that axis starts from this value.
                sd.DataDictionary[dictIndex] = buffer;
                // Only the selected axis is on screen, so the display callback runs for it alone.
                if (axis == CurrentSlaveAxis)
                {
                    action(info.ObjectDictionary[dictIndex], sd.DataDictionary[dictIndex]);
                }
            }
        }
        /// <summary>
        /// Broadcasts a locally downloaded value to every subscriber of the provider, passing this
        /// as the sender so that OnSlaveObjectValueChanged here ignores it.
        /// </summary>
        private void NotifySlaveObjectValueChanged(int axis, ushort index, byte subIndex, byte[] buffer)
        {
            if (provider != null)
            {
                SlaveObjectValueChangedEventArgs e = new SlaveObjectValueChangedEventArgs();
                e.Axis = axis;
                e.Index = index;
                e.SubIndex = subIndex;
                e.Value = buffer;
                provider.RaiseSlaveObjectValueChanged(this, e);
            }
        }
        /// <summary>
        /// Rebuilds all per-slave state from the device list and resets the selection to slave 0,
        /// axis 0 with commands disabled. pvConfigMap is left as it is. A duplicate device number
        /// makes Dictionary.Add throw ArgumentException part way through.
        /// </summary>
        public void Initialize(List<EtherCATDevice> devices)
        {
            dataMap.Clear();
            isLoadedMap.Clear();
            viewModelIndexMap.Clear();
            CurrentSlaveNumber = 0;
            CurrentSlaveAxis = 0;
            IsCommandEnable = false;
            foreach(EtherCATDevice device in devices)
            {
                // Collects twelve indexes for each axis: the ten form parameters, the direction
                // object and 0x6041. Upload reads all of them and Download writes all of them
                // back.
                List<uint> indexList = new List<uint>();
                for(int i =0; i < device.Info.AxisCount; i++)
                {
                    indexList.Add(Operation.CreateIndex(0x6041, 0, i));
                    indexList.Add(Operation.CreateIndex(0x60FF, 0, i));
                    indexList.Add(Operation.CreateIndex(0x6083, 0, i));
                    indexList.Add(Operation.CreateIndex(0x6084, 0, i));
                    indexList.Add(Operation.CreateIndex(0x6085, 0, i));
                    indexList.Add(Operation.CreateIndex(0x60C5, 0, i));
                    indexList.Add(Operation.CreateIndex(0x607F, 0, i));
                    indexList.Add(Operation.CreateIndex(0x60C6, 0, i));
                    indexList.Add(Operation.CreateIndex(0x6080, 0, i));
                    indexList.Add(Operation.CreateIndex(0x6067, 0, i));
                    indexList.Add(Operation.CreateIndex(0x607E, 0, i));
                    indexList.Add(Operation.CreateIndex(0x6068, 0, i));
                }
                // CreateData builds the slave's cache from this index list. The list therefore
                // decides which entries Upload and Download loop over.
                SlaveData sd = device.Info.CreateData(indexList);
                sd.Number = device.Number;
                dataMap.Add(device.Number, sd);
                // One flag per axis, indexed by the axis number that UpdateDevice receives. An
                // axis number of AxisCount or more throws IndexOutOfRangeException there.
                bool[] axisLoaded = new bool[device.Info.AxisCount];
                Array.Clear(axisLoaded, 0, axisLoaded.Length);
                isLoadedMap.Add(device.Number, axisLoaded);
            }
            // Maps view model property names to (index, sub-index) for validation. The axis offset
            // is added later by CreateIndex with CurrentSlaveAxis. Calling Initialize clears this
            // map first, which avoids duplicate-key exceptions.
            viewModelIndexMap.Add("TargetSpeed", Tuple.Create<ushort, byte>(0x60FF, 0));
            viewModelIndexMap.Add("Acceleration", Tuple.Create<ushort, byte>(0x6083, 0));
            viewModelIndexMap.Add("Deceleration", Tuple.Create<ushort, byte>(0x6084, 0));
            viewModelIndexMap.Add("EnmergencyStopDeceleration", Tuple.Create<ushort, byte>(0x6085, 0));
            viewModelIndexMap.Add("MaxAccelerationLimit", Tuple.Create<ushort, byte>(0x60C5, 0));
            viewModelIndexMap.Add("MaxSpeedLimit", Tuple.Create<ushort, byte>(0x607F, 0));
            viewModelIndexMap.Add("MaxDecelerationLimit", Tuple.Create<ushort, byte>(0x60C6, 0));
            viewModelIndexMap.Add("MotorSpeedLimit", Tuple.Create<ushort, byte>(0x6080, 0));
            viewModelIndexMap.Add("InPlaceWindow", Tuple.Create<ushort, byte>(0x6067, 0));
            viewModelIndexMap.Add("InPlaceWindowTime", Tuple.Create<ushort, byte>(0x6068, 0));
        }
        /// <summary>
        /// Switches the page to another slave and axis. It saves the outgoing axis's motion mode,
        /// restores the incoming one (0 if never seen), uploads fresh values, then refreshes
        /// command states and titles. Selecting the current pair again returns at once, with no
        /// upload.
        /// </summary>
        public void UpdateDevice(int number, ushort axis, bool supportPV)
        {
            // Right after Initialize the selection is (0, 0). Choosing slave 0, axis 0 first
            // therefore does nothing, and no upload happens for it.
            if (CurrentSlaveNumber == number && CurrentSlaveAxis == axis)
            {
                return;
            }
            //保存之前的运动模式
            SetMotionMode(CurrentSlaveNumber, CurrentSlaveAxis, ViewModel.MotionMode);
            // These view model values are set before CurrentSlaveNumber and CurrentSlaveAxis
            // change. Any handler they set off still sees the old slave and axis.
            ViewModel.IsSupport = supportPV;
            ViewModel.MotionMode = GetMotionMode(number, axis);
            CurrentSlaveNumber = number;
            CurrentSlaveAxis = axis;
            // Both branches upload, so values are read from the drive on every switch. The flag
            // only records that the axis has been loaded at least once.
            if (isLoadedMap[number][axis])
            {
                Upload();
            }
            else
            {
                Upload();
                isLoadedMap[number][axis] = true; 
            }
            UpdateCommandStatus();
            RefreshParameterTitle(axis);
        }
        /// <summary>
        /// Titles show the index offset by 0x800 per axis. For example, target speed on axis 1
        /// gives 0x60FF + 0x800 = 0x68FF, printed as "68FF". Axis 0 shows the plain index.
        /// </summary>
        private void RefreshParameterTitle(int axisIndex)
        {
            // X4 formats as four upper-case hex digits without a prefix, so the title reads like
            // "60FF-00h".
            ViewModel.TargetSpeedTitle = string.Format("目标速度（{0:X4}-00h）：", 0x60FF + 0x800 * axisIndex);
            ViewModel.AccelerationTitle = string.Format("加速度（{0:X4}-00h）：", 0x6083 + 0x800 * axisIndex);
            ViewModel.DecelerationTitle = string.Format("减速度（{0:X4}-00h）：", 0x6084 + 0x800 * axisIndex);
            ViewModel.EnmergencyStopDecelerationTitle = string.Format("急停减速度（{0:X4}-00h）：", 0x6085 + 0x800 * axisIndex);
            ViewModel.MaxAccelerationLimitTitle = string.Format("最大加速度限制（{0:X4}-00h）：", 0x60C5 + 0x800 * axisIndex);
            ViewModel.MaxSpeedLimitTitle = string.Format("最大速度限制（{0:X4}-00h）：", 0x607F + 0x800 * axisIndex);
            ViewModel.MotorSpeedLimitTitle = string.Format("电机速度限制（{0:X4}-00h）：", 0x6080 + 0x800 * axisIndex);
            ViewModel.MaxDecelerationLimitTitle = string.Format("最大减速度限制（{0:X4}-00h）：", 0x60C6 + 0x800 * axisIndex);
            ViewModel.MotorRunningDirectionTitle = string.Format("电机运行方向（{0:X4}-00h）：", 0x607E + 0x800 * axisIndex);
        }
        
        /// <summary>
        /// Refreshes status indicators from the latest received PDO values. For example, status
        /// word 0x0C08 sets InternalLimit (0x800) and Fault (0x8), and also ArrivalTarget (0x400)
        /// when PV is the displayed mode.
        /// </summary>
        public void UpdateControlStatus()
        {
            uint statusWord = pdoClient.StatusWordRx;
            // Uses the mode the drive reports, not the one commanded. Bit 0x400 is only trusted as
            // ArrivalTarget while the drive reports PV.
            if ((MotionSimulatorMode)pdoClient.ModesOfOperDispRx == MotionSimulatorMode.PV)
            {
                ViewModel.ArrivalTarget = (statusWord & 0x400) == 0x400;
            }
            else
            {
                ViewModel.ArrivalTarget = false;
            }
            ViewModel.CommandSpeedIsZero = pdoClient.IsCommandTargetZero();
            ViewModel.InternalLimit = (statusWord & 0x800) == 0x800;
            ViewModel.Fault = (statusWord & 0x8) == 0x8;
            // The direction can be edited only while the drive is not enabled.
            ViewModel.IsMotorRunningDirectionEnable = !pdoClient.IsEnable();
        }
        /// <summary>
        /// Compares the commanded mode (ModesOfOperTx) with PV, unlike UpdateControlStatus, which
        /// looks at the reported mode. The result sets both the command gate and the page's
        /// selected state.
        /// </summary>
        public void UpdateCommandStatus()
        {
            // Each command's CanExecute reads IsCommandEnable, which has no change notification.
            // The RaiseCanExecuteChanged calls that follow are what refresh the buttons.
            IsCommandEnable = (MotionSimulatorMode)pdoClient.ModesOfOperTx == MotionSimulatorMode.PV;
            ViewModel.IsSelected = (MotionSimulatorMode)pdoClient.ModesOfOperTx == MotionSimulatorMode.PV;
            ViewModel.RunCommand.RaiseCanExecuteChanged();
            ViewModel.CWCommand.RaiseCanExecuteChanged();
            ViewModel.CCWCommand.RaiseCanExecuteChanged();
            ViewModel.StopCWCommand.RaiseCanExecuteChanged();
            ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Disables all PV commands regardless of mode. SaveCommand is refreshed with the rest,
        /// although its enable condition is not set in this class.
        /// </summary>
        public void DisableCommandStatus()
        {
            IsCommandEnable = false;
            ViewModel.RunCommand.RaiseCanExecuteChanged();
            ViewModel.CWCommand.RaiseCanExecuteChanged();
            ViewModel.CCWCommand.RaiseCanExecuteChanged();
            ViewModel.StopCWCommand.RaiseCanExecuteChanged();
            ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }
        //读取对象字典
        public void Upload()
        {
            // Upload needs a slave added by Initialize. Without one it leaves the form untouched.
            if (!dataMap.ContainsKey(CurrentSlaveNumber))
            {
                return;
            }
            // Turns off OnPropertyChanged while the form is filled, so loading values does not
            // download each one straight back to the drive.
            ViewModel.EnableValidate = false;
            SlaveData slaveData = dataMap[CurrentSlaveNumber];
            SlaveInformation info = ControllerUtil.GetSlaveInfo(slaveData);
            //上载对象字典
            foreach (var item in slaveData.DataDictionary)
            {
                //如果读取出错，则退出
                if (Model.UploadObjectEx(info.ObjectDictionary[item.Key], CurrentSlaveNumber, item.Value).IsWin32Error)
                {
                    // The first failed read stops the upload. Entries read before it are refreshed
                    // in the cache, but the form keeps its old values. Validation is re-enabled so
                    // that user edits work again.
                    ViewModel.EnableValidate = true;
                    return;
                }
            }
            // Target speed comes from the PDO output value, not from the object dictionary. The
            // form shows what will next be sent cyclically.
            ViewModel.TargetSpeed = pdoClient.TargetVelocityTx.ToString();
            uint dictIndex = Operation.CreateIndex(0x6083, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.Acceleration = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x6084, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.Deceleration = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x6085, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.EnmergencyStopDeceleration= Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x60C5, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.MaxAccelerationLimit = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x607F, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.MaxSpeedLimit = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x60C6, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.MaxDecelerationLimit = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x6080, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.MotorSpeedLimit = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x6067, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.InPlaceWindow = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            dictIndex = Operation.CreateIndex(0x607E, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                // Decoded as in RefreshMotorRunningDirection: 1 when bit 7 is set, otherwise 0.
                int value = Model.GetValueInt(info.ObjectDictionary[dictIndex], slaveData.DataDictionary[dictIndex]);
                ViewModel.MotorRunningDirection = (value & 0xE0) >= 0x80 ? 1 : 0;
            }
            dictIndex = Operation.CreateIndex(0x6068, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                ViewModel.InPlaceWindowTime = Model.GetValueString(info.ObjectDictionary[dictIndex],
                    slaveData.DataDictionary[dictIndex],
                    NumberStyles.Number
                    );
            }
            // Re-enabled only after every field is set. Each earlier assignment was skipped by
            // OnPropertyChanged.
            ViewModel.EnableValidate = true;
        }
        /// <summary>
        /// Writes the whole form to the drive. It encodes each present field into its cached buffer
        /// for the selected axis, then downloads every entry in the slave's cache. Unlike the
        /// per-field path, it does not broadcast to other listeners.
        /// </summary>
        public void Download()
        {
            // Turned off for consistency with Upload. This method itself only reads view model
            // properties.
            ViewModel.EnableValidate = false;
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation info = ControllerUtil.GetSlaveInfo(sd);
            int targetSpeed;
            // A target speed that does not parse as an int is left unsent, and the previous PDO
            // value stays.
            if (int.TryParse(ViewModel.TargetSpeed, out targetSpeed))
            {
                pdoClient.TargetVelocityTx = targetSpeed;
            }


            uint dictIndex = Operation.CreateIndex(0x6083, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.Acceleration, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x6084, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.Deceleration, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x6085, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.EnmergencyStopDeceleration, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x60C5, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.MaxAccelerationLimit, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x607F, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.MaxSpeedLimit, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x60C6, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.MaxDecelerationLimit, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x6080, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.MotorSpeedLimit, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x6067, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.InPlaceWindow, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x607E, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                // The 0/1 choice is encoded as 0x00 or 0xE0, so any nonzero view model value
                // writes 0xE0. Decoding it back gives 1.
                int value = ViewModel.MotorRunningDirection == 0 ? 0x00 : 0xE0;
                Model.SetValueInt(info.ObjectDictionary[dictIndex], value, sd.DataDictionary[dictIndex]);
            }
            dictIndex = Operation.CreateIndex(0x6068, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], ViewModel.InPlaceWindowTime, sd.DataDictionary[dictIndex]);
            }

            //下载对象字典
            foreach (var item in sd.DataDictionary)
            {
                // Includes entries for every axis and for 0x6041. These carry whatever was last
                // uploaded or received, not only the fields edited on this form.
                Model.DownloadObjectEx(info.ObjectDictionary[item.Key], CurrentSlaveNumber, item.Value);
            }
            ViewModel.EnableValidate = true;
        }

        /// <summary>
        /// Sends the signed target speed with control word 0xF. For example, "-500" runs at -500.
        /// Nothing is sent if the text is not an int, and the value is not stored for StopCW.
        /// </summary>
        public void Run()
        {
            int targetSpeed;
            if (int.TryParse(ViewModel.TargetSpeed, out targetSpeed))
            {
                pdoClient.ControlWordTx = 0xf;
                pdoClient.TargetVelocityTx = targetSpeed;
            }
        }
        /// <summary>
        /// Last signed target speed parsed by CW or CCW. It defaults to 0, so StopCW before either
        /// of them sends 0.
        /// </summary>
        private int _targetVelocity;
        /// <summary>
        /// Always sends a non-negative velocity: "-500" and "500" both send 500. It then stores the
        /// parsed signed text value for StopCW.
        /// </summary>
        public void CW()
        {
            int targetSpeed;
            if (int.TryParse(ViewModel.TargetSpeed, out targetSpeed))
            {
                pdoClient.ControlWordTx = 0xf;
                pdoClient.TargetVelocityTx = Math.Abs(targetSpeed);
                PushVelocity(targetSpeed);
            }
        }
        /// <summary>
        /// Always sends a non-positive velocity: "500" sends -500.
        /// </summary>
        public void CCW()
        {
            int targetSpeed;
            if (int.TryParse(ViewModel.TargetSpeed, out targetSpeed))
            {
                pdoClient.ControlWordTx = 0xf;
                pdoClient.TargetVelocityTx = -Math.Abs(targetSpeed);

                // Stores the parsed value, not the negated one sent. After CCW with "500", StopCW
                // sends +500.
                PushVelocity(targetSpeed);
            }
        }
        /// <summary>
        /// Differs from the run commands only by bit 0x100 in the control word (0x10F instead of
        /// 0xF). It sends as target the value last stored by CW or CCW.
        /// </summary>
        public void StopCW()
        {
            pdoClient.ControlWordTx = 0x10f;
            pdoClient.TargetVelocityTx = PopVelocity();
        }
        /// <summary>
        /// Overwrites the single stored value. Only the last CW or CCW counts.
        /// </summary>
        public void PushVelocity(int v)
        {
            _targetVelocity = v;
        }
        /// <summary>
        /// Returns the stored value without clearing it, so repeated StopCW calls send the same
        /// velocity.
        /// </summary>
        public int PopVelocity()
        {
            return _targetVelocity;
        }
        #region 附加功能
        /// <summary>
        /// Checks a mapped field's new text against the selected axis's dictionary entry and
        /// cancels the change when ControllerUtil.Validate rejects it. Unmapped properties always
        /// pass.
        /// </summary>
        private void OnPropertyValidating(object sender, PropertyValidatingEventArgs e)
        {
            if (viewModelIndexMap.ContainsKey(e.PropertyName))
            {
                SlaveData sd = dataMap[CurrentSlaveNumber];
                Tuple<ushort, byte> t = viewModelIndexMap[e.PropertyName];
                uint dictIndex = Operation.CreateIndex(t.Item1, t.Item2, CurrentSlaveAxis);
                // NewValue is cast to string directly, so mapped properties must carry string
                // values.
                e.CancelChanged = !ControllerUtil.Validate(sd,((string)e.NewValue), dictIndex);
            }
        }
        /// <summary>
        /// Writes each accepted edit of a mapped field, or of the direction, to the drive at once.
        /// TargetSpeed only updates the PDO output.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // False during Upload and Download. Their bulk assignments are therefore not
            // downloaded one by one.
            if (!ViewModel.EnableValidate)
            {
                return;
            }
            switch (e.PropertyName)
            {
                // Target speed is a cyclic PDO value, so it skips the dictionary download and the
                // broadcast.
                case "TargetSpeed":
                    DownloadTargetSpeed();
                    break;
                case "Acceleration":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6083, 0, ViewModel.Acceleration);
                    break;
                case "Deceleration":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6084, 0, ViewModel.Deceleration);
                    break;
                case "EnmergencyStopDeceleration":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6085, 0, ViewModel.EnmergencyStopDeceleration);
                    break;
                case "MaxAccelerationLimit":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x60C5, 0, ViewModel.MaxAccelerationLimit);
                    break;
                case "MaxSpeedLimit":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x607F, 0, ViewModel.MaxSpeedLimit);
                    break;
                case "MaxDecelerationLimit":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x60C6, 0, ViewModel.MaxDecelerationLimit);
                    break;
                case "MotorSpeedLimit":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6080, 0, ViewModel.MotorSpeedLimit);
                    break;
                case "InPlaceWindow":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6067, 0, ViewModel.InPlaceWindow);
                    break;
                // The direction uses a 0/1 view value that must be encoded, so it has its own
                // download method.
                case "MotorRunningDirection":
                    DownloadMotorRunningDirection();
                    break;
                case "InPlaceWindowTime":
                    DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6068, 0, ViewModel.InPlaceWindowTime);
                    break;
            }
        }
        /// <summary>
        /// Same parse rule as Download: unparsable text leaves the previous PDO target unchanged.
        /// </summary>
        private void DownloadTargetSpeed()
        {
            int targetSpeed;
            if (int.TryParse(ViewModel.TargetSpeed, out targetSpeed))
            {
                pdoClient.TargetVelocityTx = targetSpeed;
            }
        }
        /// <summary>
        /// Encodes the 0/1 choice as 0x00 or 0xE0 in the cached buffer, downloads it for the
        /// selected axis, and broadcasts the new bytes.
        /// </summary>
        private void DownloadMotorRunningDirection()
        {
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation info = ControllerUtil.GetSlaveInfo(sd);
            uint dictIndex = Operation.CreateIndex(0x607E, 0, CurrentSlaveAxis);     //计算字典项位置
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                int value = ViewModel.MotorRunningDirection == 0 ? 0x00 : 0xE0;
                Model.SetValueInt(info.ObjectDictionary[dictIndex], value, sd.DataDictionary[dictIndex]);
                Model.DownloadObjectEx(info.ObjectDictionary[dictIndex], CurrentSlaveNumber, sd.DataDictionary[dictIndex]);
                // Broadcasts the cached buffer itself, so receivers store this same array
                // reference.
                NotifySlaveObjectValueChanged(CurrentSlaveAxis, 0x607E, 0, sd.DataDictionary[dictIndex]);
            }
        }
        /// <summary>
        /// Parses the text into the cached buffer for one entry, downloads it to the slave given by
        /// sd.Number, and broadcasts it. If the slave's dictionary lacks the entry, nothing is
        /// written.
        /// </summary>
        private void DownloadAndNotify(SlaveData sd, int axis, ushort index, byte subIndex, string value)
        {
            SlaveInformation info = ControllerUtil.GetSlaveInfo(sd);
            uint dictIndex = Operation.CreateIndex(index, subIndex, axis);
            if (info.ObjectDictionary.ContainsKey(dictIndex))
            {
                Model.SetValueString(info.ObjectDictionary[dictIndex], value, sd.DataDictionary[dictIndex]);
                Model.DownloadObjectEx(info.ObjectDictionary[dictIndex], sd.Number, sd.DataDictionary[dictIndex]);
                // The notification uses CurrentSlaveAxis. Every caller passes that same value as
                // axis.
                NotifySlaveObjectValueChanged(CurrentSlaveAxis, index, subIndex, sd.DataDictionary[dictIndex]);
            }
        }
        /// <summary>
        /// Inserts or overwrites the mode for a (slave, axis) pair. The Add only creates the key,
        /// and the assignment below always sets the value.
        /// </summary>
        private void SetMotionMode(int number, int axis, int value)
        {
            AxisKey key = new AxisKey(number, axis);
            if (!pvConfigMap.ContainsKey(key))
            {
                pvConfigMap.Add(key, value);
            }
            //保存当前设置
            pvConfigMap[key] = value;
        }
        /// <summary>
        /// Returns the saved mode for a pair, or 0 for a pair never saved through SetMotionMode.
        /// </summary>
        private int GetMotionMode(int number, int axis)
        {
            AxisKey key = new AxisKey(number, axis);
            if (pvConfigMap.ContainsKey(key))
            {
                return pvConfigMap[key];
            }
            return 0;
        }
        #endregion
    }
}
