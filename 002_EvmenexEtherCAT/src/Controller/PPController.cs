/*
 * Keeps a parameter panel for one selected slave and axis in step with that slave's cached object
 * buffers, the device and other panels. Initialize builds a SlaveData per device for a fixed list
 * of object indices on every axis. UpdateDevice selects a slave and axis and calls Upload, which
 * reads every cached object from the device and formats the selected axis's values into the view
 * model's text fields. Edits are vetoed by OnPropertyValidating; accepted ones are written one
 * object at a time by OnPropertyChanged and broadcast through the MotionSimulatorController, while
 * Download writes them all. Broadcasts from other listeners reach OnSlaveObjectValueChanged, which
 * updates the buffers and, for the shown axis, the view. Initialize must run before any method
 * that indexes dataMap.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// CurrentSlaveNumber and CurrentSlaveAxis decide which cached buffers every handler reads and
    /// writes, so they must name a slave added by Initialize and an axis below its AxisCount before
    /// any handler that indexes dataMap or isLoadedMap runs.
    /// </summary>
    public class PPController
    {
        /// <summary>
        /// Maps a slave number to its SlaveData, which holds one byte buffer per object index
        /// listed in Initialize. SetValueString and SetValueInt change these buffers in place, and
        /// Refresh replaces them with incoming arrays.
        /// </summary>
        private Dictionary<int, SlaveData> dataMap;
        private PdoClient pdoClient;
        /// <summary>
        /// Maps a slave number to one flag per axis, sized by the device's AxisCount. UpdateDevice
        /// sets a flag after the first Upload for that axis.
        /// </summary>
        private Dictionary<int, bool[]> isLoadedMap;
        /// <summary>
        /// Holds the OnlineChangePosition and AbsoluteMode choices per slave and axis. They live
        /// only in memory, are swapped in and out by UpdateDevice, and are created on demand by
        /// GetPPConfig.
        /// </summary>
        private Dictionary<AxisKey, PPConfig> ppConfigMap;
        /// <summary>
        /// Maps a view-model property name to its (index, subindex) pair so OnPropertyValidating
        /// can find the object to check against. MotorRunningDirection is not listed, so that
        /// property is never validated there.
        /// </summary>
        private Dictionary<string, Tuple<ushort, byte>> viewModelIndexMap;

        /// <summary>
        /// Set by RegisterSlaveObjectDataChanged. While it is null, NotifySlaveObjectValueChanged
        /// does nothing, so edits still reach the device but are not broadcast.
        /// </summary>
        private MotionSimulatorController provider;

        /// <summary>
        /// Only the view model is null-checked; client is stored as given and used by the Locate
        /// predicate and the status methods. IsCommandEnable starts false, so both commands report
        /// that they cannot execute until UpdateCommandStatus finds PP mode.
        /// </summary>
        public PPController(PPViewModel viewModel, PdoClient client)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            pdoClient = client;
            ViewModel = viewModel;

            // Locate also needs pdoClient.IsEnable() to be true, while Download only needs
            // IsCommandEnable.
            ViewModel.LocateCommand = new DelegateCommand(Locate, () => IsCommandEnable && pdoClient.IsEnable());
            ViewModel.DownloadCommand = new DelegateCommand(Download, () => IsCommandEnable);

            dataMap = new Dictionary<int, SlaveData>();
            isLoadedMap = new Dictionary<int, bool[]>();
            viewModelIndexMap = new Dictionary<string, Tuple<ushort, byte>>();
            ppConfigMap = new Dictionary<AxisKey, PPConfig>();
            // Validating lets the controller veto an edit against the object dictionary before it
            // is accepted. Changed then pushes the accepted value to the device.
            ViewModel.PropertyValidating += OnPropertyValidating;
            viewModel.PropertyChanged += OnPropertyChanged;
        }

        public PPViewModel ViewModel { get; set; }
        /// <summary>
        /// UpdateDevice sets these and also saves and restores the PP options for each pair.
        /// Setting them directly skips that swap and skips the Upload.
        /// </summary>
        public int CurrentSlaveNumber { get; set; }
        public ushort CurrentSlaveAxis { get; set; }
        /// <summary>
        /// Changing this alone does not refresh the buttons. UpdateCommandStatus and
        /// DisableCommandStatus raise CanExecuteChanged after they set it.
        /// </summary>
        public bool IsCommandEnable { get; set; }

        /// <summary>
        /// Subscribes to the controller's broadcasts and keeps a reference to it, so this instance
        /// both receives and raises value changes. Calling it twice subscribes the handler twice.
        /// </summary>
        public void RegisterSlaveObjectDataChanged(MotionSimulatorController controller)
        {
            controller.SlaveObjectValueChanged += OnSlaveObjectValueChanged;
            provider = controller;
        }

        /// <summary>
        /// Routes each broadcast index and subindex pair to the matching view field. Pairs not
        /// listed here, such as 0x6041 entries, are ignored. Nothing happens until Initialize has
        /// added the currently selected slave.
        /// </summary>
        private void OnSlaveObjectValueChanged(object sender, SlaveObjectValueChangedEventArgs e)
        {
            // NotifySlaveObjectValueChanged passes this as the sender. Skipping those events stops
            // an edit from being fed back into the buffer and view it came from.
            if (sender == this)
            {
                return;
            }

            // The update is applied to the currently selected slave's data, using only the axis
            // carried by the event.
            if (dataMap.ContainsKey(CurrentSlaveNumber))
            {
                // The direction object is decoded from bits rather than shown as a number, so it
                // takes its own path and does not go through Refresh.
                if (e.Index == 0x607E && e.SubIndex == 0x00)
                {
                    RefreshMotorRunningDirection(e.Axis, e.Value);
                }
                else if (e.Index == 0x607A && e.SubIndex == 0x00)
                {
                    // Refresh stores the buffer for any axis, but the lambda that formats the text
                    // only runs when e.Axis is the axis on screen.
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.TargetPosition = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6083 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.Acceleration = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6081 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxSpeed = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6084 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.Deceleration = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6082 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.TerminateSpeed = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6085 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.EnmergencyStopDeceleration = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x607D && e.SubIndex == 0x01)
                {
                    // 0x607D is split by subindex: 0x01 feeds MinPositionLimit here, and 0x02
                    // feeds MaxPositionLimit two branches below.
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MinPositionLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x607F && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxSpeedLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x607D && e.SubIndex == 0x02)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxPositionLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x60C5 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxAccelerationLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6080 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MotorSpeedLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x60C6 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.MaxDecelerationLimit = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6065 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.PositionOffsetWindow = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6067 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.InPlaceWindow = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6066 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.PositionOffsetTime = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
                else if (e.Index == 0x6068 && e.SubIndex == 0x00)
                {
                    Refresh(e.Axis, e.Index, e.SubIndex, e.Value, (i, d) =>
                    {
                        ViewModel.InPlaceWindowTime = Model.GetValueString(i, d, NumberStyles.Number);
                    });
                }
            }
        }

        /// <summary>
        /// Stores the raw buffer for any axis and updates the view only for the shown axis.
        /// Decoding keeps the top three bits (mask 0xE0) and treats 128 or more, meaning bit 0x80
        /// is set, as direction 1. For example, 0xE0 gives 224 and maps to 1, 0x60 gives 96 and
        /// maps to 0, and 0x00 maps to 0.
        /// </summary>
        private void RefreshMotorRunningDirection(int axis, byte[] buffer)
        {
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation si = ControllerUtil.GetSlaveInfo(sd);
            uint index = Operation.CreateIndex(0x607E, 0x00, axis);
            // If the slave's object dictionary has no such index, the event is dropped, so an axis
            // number beyond the device changes nothing.
            if (si.ObjectDictionary.ContainsKey(index))
            {
                sd.DataDictionary[index] = buffer;
                if (axis == CurrentSlaveAxis)
                {
                    int value = Model.GetValueInt(si.ObjectDictionary[index], sd.DataDictionary[index]);
                    int direction = (value & 0xE0) >= 128 ? 1 : 0;
                    // Assigns only on a real change, so an unchanged direction does not raise
                    // another property change on the view model.
                    if (ViewModel.MotorRunningDirection != direction)
                    {
                        ViewModel.MotorRunningDirection = direction;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by every numeric branch of OnSlaveObjectValueChanged. The action receives the
        /// object's description together with the stored buffer, so Model.GetValueString can format
        /// it according to that object's data type.
        /// </summary>
        private void Refresh(int axis, ushort index, byte subIndex, byte[] buffer, Action<SlaveObject, byte[]> action)
        {
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation si = ControllerUtil.GetSlaveInfo(sd);
            uint indexFinal = Operation.CreateIndex(index, subIndex, axis);
            if (si.ObjectDictionary.ContainsKey(indexFinal))
            {
                // The dictionary now holds the event's own array, not a copy. Later in-place
                // writes to this index therefore also change the array the sender passed.
                sd.DataDictionary[indexFinal] = buffer;
                if (axis == CurrentSlaveAxis)
                {
                    action.Invoke(si.ObjectDictionary[indexFinal], sd.DataDictionary[indexFinal]);
                }
            }
        }

        /// <summary>
        /// Builds the event from a buffer that has already been written to the device. It raises it
        /// through provider with this as the sender, which this instance's own handler skips. Other
        /// subscribers receive the same array instance.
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
        /// Resets the per-slave state and the selection, then registers 18 object indices per axis
        /// for each device; a two-axis device gets 36 buffers. ppConfigMap is not cleared, so
        /// remembered PP options survive re-initialization. Two devices with the same Number would
        /// make dataMap.Add throw.
        /// </summary>
        public void Initialize(List<EtherCATDevice> devices)
        {
            dataMap.Clear();
            isLoadedMap.Clear();
            viewModelIndexMap.Clear();
            // The selection becomes slave 0, axis 0. Because UpdateDevice returns early for the
            // same pair, calling UpdateDevice(0, 0, …) straight after this does nothing, including
            // no Upload.
            CurrentSlaveNumber = 0;
            CurrentSlaveAxis = 0;
            IsCommandEnable = false;

            foreach (EtherCATDevice device in devices)
            {
                // This list sets which objects Upload reads and Download writes for the slave.
                // 0x6041 is cached and uploaded but feeds no view field.
                List<uint> indexList = new List<uint>();
                bool[] axisLoaded = new bool[device.Info.AxisCount];
                for (int i = 0; i < device.Info.AxisCount; i++)
                {
                    indexList.Add(Operation.CreateIndex(0x6041, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x607A, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6083, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6081, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6084, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6082, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6085, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x607D, 0x01, i));
                    indexList.Add(Operation.CreateIndex(0x607F, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x607D, 0x02, i));
                    indexList.Add(Operation.CreateIndex(0x60C5, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6080, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x60C6, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6065, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6067, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6066, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x6068, 0x00, i));
                    indexList.Add(Operation.CreateIndex(0x607E, 0x00, i));
                }

                // CreateData builds one buffer per listed index. Number is copied in so that
                // DownloadAndNotify can address the slave from the SlaveData alone.
                SlaveData data = device.Info.CreateData(indexList);
                data.Number = device.Number;
                dataMap.Add(device.Number, data);

                // A new bool array is already all false, so after this every axis counts as not
                // yet loaded.
                Array.Clear(axisLoaded, 0, axisLoaded.Length);
                isLoadedMap.Add(device.Number, axisLoaded);
            }

            // These keys must match the view model's PropertyName values exactly, including the
            // spelling EnmergencyStopDeceleration. A name that does not match is never validated,
            // because ContainsKey fails.
            viewModelIndexMap.Add("TargetPosition", Tuple.Create<ushort, byte>(0x607A, 0x00));
            viewModelIndexMap.Add("Acceleration", Tuple.Create<ushort, byte>(0x6083, 0x00));
            viewModelIndexMap.Add("MaxSpeed", Tuple.Create<ushort, byte>(0x6081, 0x00));
            viewModelIndexMap.Add("Deceleration", Tuple.Create<ushort, byte>(0x6084, 0x00));
            viewModelIndexMap.Add("TerminateSpeed", Tuple.Create<ushort, byte>(0x6082, 0x00));
            viewModelIndexMap.Add("EnmergencyStopDeceleration", Tuple.Create<ushort, byte>(0x6085, 0x00));
            viewModelIndexMap.Add("MinPositionLimit", Tuple.Create<ushort, byte>(0x607D, 0x01));
            viewModelIndexMap.Add("MaxSpeedLimit", Tuple.Create<ushort, byte>(0x607F, 0x00));
            viewModelIndexMap.Add("MaxPositionLimit", Tuple.Create<ushort, byte>(0x607D, 0x02));
            viewModelIndexMap.Add("MaxAccelerationLimit", Tuple.Create<ushort, byte>(0x60C5, 0x00));
            viewModelIndexMap.Add("MotorSpeedLimit", Tuple.Create<ushort, byte>(0x6080, 0x00));
            viewModelIndexMap.Add("MaxDecelerationLimit", Tuple.Create<ushort, byte>(0x60C6, 0x00));
            viewModelIndexMap.Add("PositionOffsetWindow", Tuple.Create<ushort, byte>(0x6065, 0x00));
            viewModelIndexMap.Add("InPlaceWindow", Tuple.Create<ushort, byte>(0x6067, 0x00));
            viewModelIndexMap.Add("PositionOffsetTime", Tuple.Create<ushort, byte>(0x6066, 0x00));
            viewModelIndexMap.Add("InPlaceWindowTime", Tuple.Create<ushort, byte>(0x6068, 0x00));
        }

        /// <summary>
        /// Switches the panel to another slave and axis, and the order matters. The outgoing pair's
        /// options are saved while CurrentSlave* still name it, the incoming pair's options are
        /// loaded, and the selection is updated before Upload, because Upload reads
        /// CurrentSlaveNumber and CurrentSlaveAxis. Command state and titles are refreshed last.
        /// </summary>
        public void UpdateDevice(int number, ushort axis, bool supportPP)
        {
            // Reselecting the pair that is already shown returns at once, with no fresh read from
            // the device.
            if (CurrentSlaveNumber == number && CurrentSlaveAxis == axis)
            {
                return;
            }

            // GetPPConfig creates an entry on first use, so the first visit to any pair shows both
            // options as false.
            GetPPConfig(CurrentSlaveNumber, CurrentSlaveAxis).OnlineChangePosition = ViewModel.OnlineChangePosition;
            GetPPConfig(CurrentSlaveNumber, CurrentSlaveAxis).AbsoluteMode = ViewModel.AbsoluteMode;
            ViewModel.IsSupport = supportPP;
            ViewModel.OnlineChangePosition = GetPPConfig(number, axis).OnlineChangePosition;
            ViewModel.AbsoluteMode = GetPPConfig(number, axis).AbsoluteMode;

            CurrentSlaveNumber = number;
            CurrentSlaveAxis = axis;

            // Upload runs in either branch; the flag only records that this axis has been read
            // once. The indexer throws if number is not in isLoadedMap or if axis is not below
            // that device's AxisCount.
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
        /// Each label shows the object index shifted by 0x800 per axis, as four uppercase hex
        /// digits from X4. For example, target position on axis 1 is 0x607A + 0x800 = 0x6E7A and
        /// shows "6E7A-00h"; axis 2 gives 0x707A. The subindex text is fixed in each format string.
        /// </summary>
        private void RefreshParameterTitle(int axisIndex)
        {
            ViewModel.TargetPositionTitle = string.Format("目标位置（{0:X4}-00h）：", 0x607A + 0x800 * axisIndex);
            ViewModel.AccelerationTitle = string.Format("加速度（{0:X4}-00h）：", 0x6083 + 0x800 * axisIndex);
            ViewModel.MaxSpeedTitle = string.Format("最大速度（{0:X4}-00h）：", 0x6081 + 0x800 * axisIndex);
            ViewModel.DecelerationTitle = string.Format("减速度（{0:X4}-00h）：", 0x6084 + 0x800 * axisIndex);
            ViewModel.TerminateSpeedTitle = string.Format("终止速度（{0:X4}-00h）：", 0x6082 + 0x800 * axisIndex);
            ViewModel.EnmergencyStopDecelerationTitle = string.Format("急停减速度（{0:X4}-00h）：", 0x6085 + 0x800 * axisIndex);
            ViewModel.MinPositionLimitTitle = string.Format("最小位置限制（{0:X4}-01h）：", 0x607D + 0x800 * axisIndex);
            ViewModel.MaxSpeedLimitTitle = string.Format("最大速度限制（{0:X4}-00h）：", 0x607F + 0x800 * axisIndex);
            ViewModel.MaxPositionLimitTitle = string.Format("最大位置限制（{0:X4}-02h）：", 0x607D + 0x800 * axisIndex);
            ViewModel.MaxAccelerationLimitTitle = string.Format("最大加速度限制（{0:X4}-00h）：", 0x60C5 + 0x800 * axisIndex);
            ViewModel.MotorSpeedLimitTitle = string.Format("电机速度限制（{0:X4}-00h）：", 0x6080 + 0x800 * axisIndex);
            ViewModel.MaxDecelerationLimitTitle = string.Format("最大减速限制（{0:X4}-00h）：", 0x60C6 + 0x800 * axisIndex);
            ViewModel.PositionOffsetWindowTitle = string.Format("位置误差窗口（{0:X4}-00h）：", 0x6065 + 0x800 * axisIndex);
            ViewModel.InPlaceWindowTitle = string.Format("到位窗口（{0:X4}-00h）：", 0x6067 + 0x800 * axisIndex);
            ViewModel.PositionOffsetTimeTitle = string.Format("位置误差时间（{0:X4}-00h）：", 0x6066 + 0x800 * axisIndex);
            ViewModel.InPlaceWindowTimeTitle = string.Format("到位窗口时间（{0:X4}-00h）：", 0x6068 + 0x800 * axisIndex);
            ViewModel.MotorRunningDirectionTitle = string.Format("电机运行方向（{0:X4}-00h）：", 0x607E + 0x800 * axisIndex);
        }

        /// <summary>
        /// Reads the status word and the displayed mode from pdoClient and sets the view's
        /// indicator flags. For example, 0x1008 in PP mode gives PositionResponse true, Fault true,
        /// InternalLimit false and PositionOffsetTooBig false.
        /// </summary>
        public void UpdateControlStatus()
        {
            ushort statusWord = pdoClient.StatusWordRx;

            // Bits 0x1000 and 0x2000 are only read when the mode display reports PP; in any other
            // mode both flags are forced to false.
            if ((MotionSimulatorMode)pdoClient.ModesOfOperDispRx == MotionSimulatorMode.PP)
            {
                ViewModel.PositionResponse = (statusWord & 0x1000) == 0x1000;
                ViewModel.PositionOffsetTooBig = (statusWord & 0x2000) == 0x2000;
            }
            else
            {
                ViewModel.PositionResponse = false;
                ViewModel.PositionOffsetTooBig = false;
            }

            // InternalLimit (0x0800) and Fault (0x0008) are read in every mode.
            ViewModel.InternalLimit = (statusWord & 0x0800) == 0x0800;
            ViewModel.Fault = (statusWord & 0x0008) == 0x0008;
            // Motor direction is editable only while pdoClient reports the drive as not enabled.
            ViewModel.IsMotorRunningDirectionEnable = !pdoClient.IsEnable();
        }

        /// <summary>
        /// Recomputes command availability from the displayed mode and mirrors it into IsSelected.
        /// It then asks each command to query CanExecute again, so the bound controls follow.
        /// </summary>
        public void UpdateCommandStatus()
        {
            IsCommandEnable = (MotionSimulatorMode)pdoClient.ModesOfOperDispRx == MotionSimulatorMode.PP;

            ViewModel.IsSelected = IsCommandEnable;
            ViewModel.LocateCommand.RaiseCanExecuteChanged();
            ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Turns the commands off without reading the mode. IsSelected is left unchanged, unlike in
        /// UpdateCommandStatus.
        /// </summary>
        public void DisableCommandStatus()
        {
            IsCommandEnable = false;

            ViewModel.LocateCommand.RaiseCanExecuteChanged();
            ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Reads every cached object of the current slave from the device into its buffer, then
        /// formats the current axis's values into the view. If any read reports a Win32 error, it
        /// stops at once: the fields keep their old text and validation is turned back on.
        /// </summary>
        public void Upload()
        {
            if (!dataMap.ContainsKey(CurrentSlaveNumber))
            {
                return;
            }

            // With EnableValidate false, OnPropertyChanged ignores the property changes caused by
            // filling the fields, so values just read are not written straight back to the device.
            ViewModel.EnableValidate = false;
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation si = ControllerUtil.GetSlaveInfo(sd);

            // The loop covers the buffers of every axis, not only the selected one.
            foreach (KeyValuePair<uint, byte[]> pair in sd.DataDictionary)
            {
                SdoResponse ret = Model.UploadObjectEx(si.ObjectDictionary[pair.Key], CurrentSlaveNumber, pair.Value);
                if (ret.IsWin32Error)
                {
                    ViewModel.EnableValidate = true;
                    return;
                }
            }
            // TargetPosition is taken from the value pdoClient holds for output, not from the
            // 0x607A buffer just read.
            ViewModel.TargetPosition = pdoClient.TargetPositionTx.ToString();

            // 加速度
            uint index = Operation.CreateIndex(0x6083, 0x00, CurrentSlaveAxis);
            // Each block skips any index missing from the slave's object dictionary, which leaves
            // that field's previous text in place.
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.Acceleration = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 最大速度
            index = Operation.CreateIndex(0x6081, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MaxSpeed = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 减速度
            index = Operation.CreateIndex(0x6084, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.Deceleration = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 终止速度
            index = Operation.CreateIndex(0x6082, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.TerminateSpeed = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 急停减速度
            index = Operation.CreateIndex(0x6085, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.EnmergencyStopDeceleration = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 最小位置限制
            index = Operation.CreateIndex(0x607D, 0x01, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MinPositionLimit = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 最大速度限制
            index = Operation.CreateIndex(0x607F, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MaxSpeedLimit = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 最大位置限制
            index = Operation.CreateIndex(0x607D, 0x02, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MaxPositionLimit = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 最大加速度限制
            index = Operation.CreateIndex(0x60C5, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MaxAccelerationLimit = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 电机速度限制
            index = Operation.CreateIndex(0x6080, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MotorSpeedLimit = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 最大减速度限制
            index = Operation.CreateIndex(0x60C6, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.MaxDecelerationLimit = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 位置误差窗口
            index = Operation.CreateIndex(0x6065, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.PositionOffsetWindow = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 到位窗口
            index = Operation.CreateIndex(0x6067, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.InPlaceWindow = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 位置误差时间
            index = Operation.CreateIndex(0x6066, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.PositionOffsetTime = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 到位窗口时间
            index = Operation.CreateIndex(0x6068, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                ViewModel.InPlaceWindowTime = Model.GetValueString(si.ObjectDictionary[index], sd.DataDictionary[index], NumberStyles.Number);
            }
            // 电机运行方向
            index = Operation.CreateIndex(0x607E, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                // Same bit rule as RefreshMotorRunningDirection: the result is 1 only when bit
                // 0x80 is set.
                int value = Model.GetValueInt(si.ObjectDictionary[index], sd.DataDictionary[index]);
                ViewModel.MotorRunningDirection = (value & 0xE0) >= 128 ? 1 : 0;
            }
            // Validation is turned back on only after every field has been filled.
            ViewModel.EnableValidate = true;
        }

        /// <summary>
        /// Copies every field of the current axis into its buffer, then writes every cached buffer
        /// of the slave to the device, including other axes' buffers as they stand. dataMap must
        /// contain CurrentSlaveNumber, or the indexer throws before anything is written.
        /// </summary>
        public void Download()
        {
            ViewModel.EnableValidate = false;
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation si = ControllerUtil.GetSlaveInfo(sd);

            // Text that does not parse as an int leaves TargetPositionTx unchanged, and no error
            // is reported.
            if(int.TryParse(ViewModel.TargetPosition, out int targetPos))
            {
                pdoClient.TargetPositionTx = targetPos;
            }

            uint index = Operation.CreateIndex(0x6083, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                // SetValueString converts the text according to the object's description and
                // writes the result into the existing buffer in place.
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.Acceleration, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6081, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MaxSpeed, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6084, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.Deceleration, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6082, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.TerminateSpeed, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6085, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.EnmergencyStopDeceleration, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x607D, 0x01, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MinPositionLimit, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x607F, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MaxSpeedLimit, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x607D, 0x02, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MaxPositionLimit, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x60C5, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MaxAccelerationLimit, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6080, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MotorSpeedLimit, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x60C6, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.MaxDecelerationLimit, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6065, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.PositionOffsetWindow, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6067, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.InPlaceWindow, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6066, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.PositionOffsetTime, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x6068, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                Model.SetValueString(si.ObjectDictionary[index], ViewModel.InPlaceWindowTime, sd.DataDictionary[index]);
            }
            index = Operation.CreateIndex(0x607E, 0x00, CurrentSlaveAxis);
            if (si.ObjectDictionary.ContainsKey(index))
            {
                // Encodes back: 0 becomes 0x00 and any other value becomes 0xE0, which decodes to
                // 1 under Upload's bit rule.
                int value = ViewModel.MotorRunningDirection == 0 ? 0x00 : 0xE0;
                Model.SetValueInt(si.ObjectDictionary[index], value, sd.DataDictionary[index]);
            }
            // All buffers are filled before any write, so each object is sent once with its final
            // value.
            foreach (KeyValuePair<uint, byte[]> pair in sd.DataDictionary)
            {
                Model.DownloadObjectEx(si.ObjectDictionary[pair.Key], CurrentSlaveNumber, pair.Value);
            }

            ViewModel.EnableValidate = true;
        }

        /// <summary>
        /// Copies the two options into a PPMode and asks pdoClient to run the Locate action. The
        /// target position is not passed here; DownloadTargetPosition or Download has already put
        /// it in TargetPositionTx.
        /// </summary>
        public void Locate()
        {
            PPMode mode = new PPMode();
            mode.OnlineChangePosition = ViewModel.OnlineChangePosition;
            mode.AbsoluteMode = ViewModel.AbsoluteMode;
            pdoClient.Run(PdoAction.Locate, mode);
        }

        /// <summary>
        /// For a mapped property, cancels the change when ControllerUtil.Validate rejects the new
        /// text for the current axis's object; unmapped names pass through untouched. NewValue is
        /// cast to string, so a mapped property whose value is not a string throws
        /// InvalidCastException. For example, editing Acceleration on axis 1 is checked against
        /// CreateIndex(0x6083, 0x00, 1).
        /// </summary>
        private void OnPropertyValidating(object sender, PropertyValidatingEventArgs e)
        {
            if (viewModelIndexMap.ContainsKey(e.PropertyName))
            {
                SlaveData sd = dataMap[CurrentSlaveNumber];
                Tuple<ushort, byte> tuple = viewModelIndexMap[e.PropertyName];
                uint index = Operation.CreateIndex(tuple.Item1, tuple.Item2, CurrentSlaveAxis);
                e.CancelChanged = !ControllerUtil.Validate(sd, (string)e.NewValue, index);
            }
        }

        /// <summary>
        /// Acts only while EnableValidate is true, so the bulk fill done by Upload is ignored. Each
        /// listed property writes just its own object to the device and broadcasts it;
        /// TargetPosition only updates the PDO output and is not broadcast.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (ViewModel.EnableValidate)
            {

                switch (e.PropertyName)
                {
                    case "TargetPosition":
                        DownloadTargetPosition();
                        break;
                    case "Acceleration":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6083, 0x00, ViewModel.Acceleration);
                        break;
                    case "MaxSpeed":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6081, 0x00, ViewModel.MaxSpeed);
                        break;
                    case "Deceleration":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6084, 0x00, ViewModel.Deceleration);
                        break;
                    case "TerminateSpeed":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6082, 0x00, ViewModel.TerminateSpeed);
                        break;
                    case "EnmergencyStopDeceleration":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6085, 0x00, ViewModel.EnmergencyStopDeceleration);
                        break;
                    case "MinPositionLimit":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x607D, 0x01, ViewModel.MinPositionLimit);
                        break;
                    case "MaxSpeedLimit":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x607F, 0x00, ViewModel.MaxSpeedLimit);
                        break;
                    case "MaxPositionLimit":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x607D, 0x02, ViewModel.MaxPositionLimit);
                        break;
                    case "MaxAccelerationLimit":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x60C5, 0x00, ViewModel.MaxAccelerationLimit);
                        break;
                    case "MotorSpeedLimit":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6080, 0x00, ViewModel.MotorSpeedLimit);
                        break;
                    case "MaxDecelerationLimit":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x60C6, 0x00, ViewModel.MaxDecelerationLimit);
                        break;
                    case "PositionOffsetWindow":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6065, 0x00, ViewModel.PositionOffsetWindow);
                        break;
                    case "InPlaceWindow":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6067, 0x00, ViewModel.InPlaceWindow);
                        break;
                    case "PositionOffsetTime":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6066, 0x00, ViewModel.PositionOffsetTime);
                        break;
                    case "InPlaceWindowTime":
                        DownloadAndNotify(dataMap[CurrentSlaveNumber], CurrentSlaveAxis, 0x6068, 0x00, ViewModel.InPlaceWindowTime);
                        break;
                    case "MotorRunningDirection":
                        DownloadMotorRunningDirection();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Text that is not a number keeps the previous TargetPositionTx, and nothing is broadcast.
        /// </summary>
        private void DownloadTargetPosition()
        {
            if(int.TryParse(ViewModel.TargetPosition, out int targetPos))
            {
                pdoClient.TargetPositionTx = targetPos;
            }
        }

        /// <summary>
        /// Encodes, stores, writes to the device, then broadcasts, in that order, so listeners
        /// receive the buffer that was actually sent.
        /// </summary>
        private void DownloadMotorRunningDirection()
        {
            SlaveData sd = dataMap[CurrentSlaveNumber];
            SlaveInformation si = ControllerUtil.GetSlaveInfo(sd);
            uint index = Operation.CreateIndex(0x607E, 0x00, CurrentSlaveAxis);
            if(si.ObjectDictionary.ContainsKey(index))
            {
                int value = ViewModel.MotorRunningDirection == 0 ? 0x00 : 0xE0;
                Model.SetValueInt(si.ObjectDictionary[index], value, sd.DataDictionary[index]);
                Model.DownloadObjectEx(si.ObjectDictionary[index], CurrentSlaveNumber, sd.DataDictionary[index]);
                NotifySlaveObjectValueChanged(CurrentSlaveAxis, 0x607E, 0x00, sd.DataDictionary[index]);
            }
        }

        /// <summary>
        /// Converts the text into the cached buffer, writes it to slave sd.Number and then
        /// broadcasts it. An index missing from the dictionary causes neither a write nor an event.
        /// </summary>
        private void DownloadAndNotify(SlaveData sd, int axis, ushort index, byte subIndex, string value)
        {
            SlaveInformation si = ControllerUtil.GetSlaveInfo(sd);
            uint indexFinal = Operation.CreateIndex(index, subIndex, axis);
            if(si.ObjectDictionary.ContainsKey(indexFinal))
            {
                Model.SetValueString(si.ObjectDictionary[indexFinal], value, sd.DataDictionary[indexFinal]);
                Model.DownloadObjectEx(si.ObjectDictionary[indexFinal], sd.Number, sd.DataDictionary[indexFinal]);

                NotifySlaveObjectValueChanged(CurrentSlaveAxis, index, subIndex, sd.DataDictionary[indexFinal]);
            }
        }

        /// <summary>
        /// Creates a default entry on first lookup, so callers never receive null. Finding an
        /// existing entry depends on AxisKey's equality.
        /// </summary>
        private PPConfig GetPPConfig(int number, int axis)
        {
            AxisKey key = new AxisKey(number, axis);
            if (!ppConfigMap.ContainsKey(key))
            {
                ppConfigMap[key] = new PPConfig();
            }
            return ppConfigMap[key];
        }

        /// <summary>
        /// Per-axis options that have no object-dictionary entry. This instance keeps them in
        /// memory only and never writes them to the device.
        /// </summary>
        private class PPConfig
        {
            public bool OnlineChangePosition { get; set; }
            public bool AbsoluteMode { get; set; }
        }
    }
}
