/*
 * Drives the homing page for the selected EtherCAT slave axis. The constructor loads the
 * homing-method list from a CSV resource, creates the homing and download commands, and subscribes
 * to Value changes on every editable parameter in the view model. UpdateDevice builds an object
 * controller and a function-option controller for the chosen device through HMFactory, then
 * uploads values and refreshes titles; the change handlers rely on those controllers existing.
 * UpdateControlStatus turns the PDO status word into homing state and command availability. Edits
 * reach the drive one at a time through the change handlers, or all together through Download;
 * ViewModel.EnableValidate is switched off during Upload so that loading values does not write
 * them back.
 */
using Evmenex.EtherCAT.CSV;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using Evmenex.EtherCAT.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.IO;

namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
	/// Canopen回零控制器
	/// </summary>
    public class HMController
    {
        /// <summary>
        /// 主站从站设备列表
        /// </summary>
        List<EtherCATDevice> _devices;

        /// <summary>
        /// PDO客户端
        /// </summary>
        PdoClient pdoClient;

        /// <summary>
        /// 仿真回零控制器
        /// </summary>
        MotionSimulatorController provider;

        /// <summary>
        /// 到达标志位
        /// </summary>
        bool arriveTargetFlag;

        /// <summary>
        /// 未达到目标位置标志位
        /// </summary>
        bool unArriveTargetFlag;

        /// <summary>
        /// 回零控制服务
        /// </summary>
        HMObjectController objController;

        /// <summary>
        /// 回零特殊模式服务
        /// </summary>
        ViewModelController funcController;

        /// <summary>
        /// 创建回零控制器
        /// </summary>
        /// <param name="viewModel">回零视图模型</param>
        /// <param name="client">PDO通信客户端</param>
        public HMController(HMViewModel viewModel, PdoClient client)
        {
            // Only the view model is checked; client is stored as given and dereferenced later by
            // the command predicates and status updates.
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            this.pdoClient = client;
            this.ViewModel = viewModel;
            // The list order defines the index that HomeMethodParameter.Value holds;
            // GetBackToZeroNumber and GetBackToZeroIndex translate between that index and the
            // method number.
            this.ViewModel.BackToZeroMethodList = CreateBackToZeroList();
            // Homing is allowed only when homing mode is being sent, pdoClient reports the drive
            // enabled, and the target-reached flag is set. UpdateControlStatus and
            // UpdateCommandStatus make WPF re-query this.
            this.ViewModel.BackToZeroCommand = new DelegateCommand(this.BackToZero,
                () => this.IsCommandEnable && pdoClient.IsEnable() && ViewModel.ArriveTagitValue);
            this.ViewModel.DownloadCommand = new DelegateCommand(this.Download,
                () => this.IsCommandEnable);

            // Weak subscriptions filtered to the "Value" property, so setting Name, Unit,
            // Description or visibility during refreshes does not fire these handlers.
            String name = "Value";
            PropertyChangedEventManager.AddHandler(
                ViewModel.HomeMethodParameter,
                OnBackToZeroChanged, name);
            for (int i = 0; i < ViewModel.MotionParameters.Count; i++)
            {
                PropertyChangedEventManager.AddHandler(
                    ViewModel.MotionParameters[i],
                    OnTriggerMotionParameter, name);
                ViewModel.MotionParameters[i].EnableValidate = true;
                // PropertyValidating lets OnValidateMotionParameter cancel a new text before it is
                // applied, by setting CancelChanged.
                ViewModel.MotionParameters[i].PropertyValidating += OnValidateMotionParameter;
            }

            for (int i = 0; i < ViewModel.LimitParameters.Count; i++)
            {
                PropertyChangedEventManager.AddHandler(
                    ViewModel.LimitParameters[i],
                    OnTriggerLimitParameter, name);
                ViewModel.LimitParameters[i].EnableValidate = true;
                ViewModel.LimitParameters[i].PropertyValidating += OnValidateLimitParameter;
            }

            PropertyChangedEventManager.AddHandler(
                ViewModel.DirectionParameter,
                OnTriggerDirectionParameter, name);

            PropertyChangedEventManager.AddHandler(
                ViewModel.ZWidthParameter,
                OnTriggerZWidthParameter, name);
        }

        /// <summary>
        /// 回零视图模型
        /// </summary>
        public HMViewModel ViewModel { get; set; }

        /// <summary>
        /// 当前控制从站号
        /// </summary>
        public int CurrentSlaveNumber { get; set; }

        /// <summary>
        /// 当前控制轴号
        /// </summary>
        public UInt16 CurrentSlaveAxis { get; set; }

        /// <summary>
        /// 是否启用命令
        /// </summary>
        public Boolean IsCommandEnable { get; set; }


        /// <summary>
        /// 注册从设备控制对象改变
        /// </summary>
        /// <param name="controller"></param>
        public void RegisterSlaveObjectDataChanged(MotionSimulatorController controller)
        {
            // The same controller is kept in provider, so NotifySlaveObjectValueChanged can raise
            // events on it.
            controller.SlaveObjectValueChanged += OnSlaveObjectValueChanged;
            provider = controller;
        }

        /// <summary>
        /// Matches the changed object index against motion, then limit, then direction, then
        /// Z-width parameters; the first match updates its view-model field and stops the search.
        /// </summary>
        void OnSlaveObjectValueChanged(Object sender, SlaveObjectValueChangedEventArgs e)
        {
            /** 如果发送方是本身不更新 */
            if (sender == this) return;
            /** UpdateMotionParameters */
            SlaveIndex index = new SlaveIndex(e.Index, e.SubIndex);

            var motions = objController.GetMotionParameters();
            var i = Model.GetIndex(motions, index);
            if (i >= 0)
            {
                ViewModel.MotionParameters[i].Value = motions[i].Value.Str;
                return;
            }

            var limits = objController.GetLimitParameters();
            i = Model.GetIndex(limits, index);
            if (i >= 0)
            {
                ViewModel.LimitParameters[i].Value = limits[i].Value.Str;
                return;
            }

            var direction = objController.GetDirectionParameter();
            if (index == direction.Index)
            {
                // Mask 0xE0 keeps bits 5 to 7, and a result of at least 128 means bit 7 is set.
                // For example, 0xE0 gives 224, so 1; 0x60 gives 96, so 0.
                ViewModel.DirectionParameter.Value = (direction.Value.Integer & 0xE0) >= 128 ? 1 : 0;
                return;
            }

            var width = objController.GetZWidthParameter();
            if (width != null)
            {
                if (index == width.Index)
                {
                    ViewModel.ZWidthParameter.Value = width.Value.Str;
                    return;
                }
            }
        }

        /// <summary>
        /// Passes this as sender so OnSlaveObjectValueChanged on this same instance ignores the
        /// event; nothing is raised until RegisterSlaveObjectDataChanged has set provider.
        /// </summary>
        void NotifySlaveObjectValueChanged(int axis, UInt16 index, Byte subIndex, Byte[] buffer)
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
		/// 初始化
		/// </summary>
        public void Initialize(List<EtherCATDevice> devices)
        {
            // Resets the selection and turns commands off; the device list is then used by
            // UpdateDevice to look devices up by Number.
            CurrentSlaveNumber = 0;
            CurrentSlaveAxis = 0;
            IsCommandEnable = false;
            this._devices = devices;
        }

        /// <summary>
		/// 更新从站设备ID和轴号
		/// </summary>
		/// <param name="number"></param>
		/// <param name="axis"></param>
		/// <param name="supportHM"></param>
		public void UpdateDevice(int number, UInt16 axis, Boolean supportHM)
        {
            // Selecting the same device and axis again does nothing, so no extra upload is made.
            if (this.CurrentSlaveNumber == number && this.CurrentSlaveAxis == axis)
            {
                return;
            }

            var device = _devices.Find(d => d.Number == number);
            // An unknown number leaves the current controllers, selection and IsSupport unchanged.
            if (device == null) return;
            ViewModel.IsSupport = supportHM;
            this.CurrentSlaveNumber = number;
            this.CurrentSlaveAxis = axis;
            var factory = new HMFactory();
            objController = factory.CreateObjectController(device, axis);
            // Creating the function controller replaces ViewModel.FunctionOptionVM with that
            // controller's own view model.
            funcController = factory.CreateFunctionController(device, ViewModel, objController);
            // Upload must follow the factory calls, because RefreshParameterValue uses both new
            // controllers; the titles are refreshed after the values.
            Upload();
            UpdateCommandStatus();
            RefreshParameterTitle();
        }

        private void RefreshParameterTitle()
        {
            ViewModel.HomeMethodParameter.Name 
                = HMObjectController.GetFullTitle(objController.GetHomeMethodParameter());

            var motions = objController.GetMotionParameters();
            // Every motion slot is made visible and read from motions[i], so the object controller
            // must supply at least one motion parameter per slot.
            for (int i = 0; i < ViewModel.MotionParameters.Count; i++)
            {
                ViewModel.MotionParameters[i].Name = HMObjectController.GetFullTitle(motions[i]);
                ViewModel.MotionParameters[i].Unit = motions[i].Unit;
                ViewModel.MotionParameters[i].Description = objController.GetRangeString(motions[i].Object);
                ViewModel.MotionParameters[i].IsVisiable = true;
            }

            var limits = objController.GetLimitParameters();
            // Limit slots without a matching limit parameter are hidden rather than read.
            for (int i = 0; i < ViewModel.LimitParameters.Count; i++)
            {
                if (i < limits.Count)
                {
                    ViewModel.LimitParameters[i].Name = HMObjectController.GetFullTitle(limits[i]);
                    ViewModel.LimitParameters[i].Unit = limits[i].Unit;
                    ViewModel.LimitParameters[i].Description = objController.GetRangeString(limits[i].Object);
                    ViewModel.LimitParameters[i].IsVisiable = true;
                }
                else
                {
                    ViewModel.LimitParameters[i].IsVisiable = false;
                }
            }

            var direction = objController.GetDirectionParameter();
            ViewModel.DirectionParameter.Name = HMObjectController.GetFullTitle(direction);
            ViewModel.DirectionParameter.Unit = direction.Unit;
            // The direction field shows the parameter's Remark, where the other fields show the
            // range string.
            ViewModel.DirectionParameter.Description = direction.Remark;

            funcController.RefreshName();

            // A null Z-width parameter means the device has none, so the field is hidden.
            var width = objController.GetZWidthParameter();
            if (width != null)
            {
                ViewModel.ZWidthParameter.Name = HMObjectController.GetFullTitle(width);
                ViewModel.ZWidthParameter.Unit = width.Unit;
                ViewModel.ZWidthParameter.Description = objController.GetRangeString(width.Object);
                ViewModel.ZWidthParameter.IsVisiable = true;
            }
            else
            {
                ViewModel.ZWidthParameter.IsVisiable = false;
            }
        }

        /// <summary>
        /// 更新轴状态
        /// </summary>
        public void UpdateControlStatus()
        {
            /** PDO接收运行模式 */
            SByte modesOfOperDispRx = pdoClient.ModesOfOperDispRx;
            /** PDO接收状态字 */
            UInt16 statusWordRx = pdoClient.StatusWordRx;

            /** 如果PDO的接收运行模式为6，回零模式 */
            if ((MotionSimulatorMode)pdoClient.ModesOfOperDispRx == MotionSimulatorMode.HM)
            {
                /** 运行状态 */
                if ((MotionSimulatorMode)modesOfOperDispRx == MotionSimulatorMode.HM)
                {
                    // Status word bits: 0x400 is bit 10 and 0x1000 is bit 12, so 0x1400 tests
                    // both. Bit 10 alone means not started, bit 10 clear means homing, and both
                    // set means complete. Example: 0x1437 & 0x1400 = 0x1400, so homing is complete.
                    if ((statusWordRx & 0x1400) == 0x400)
                    {
                        ViewModel.BackToZeroStatus = "未启动";
                    }
                    else if ((statusWordRx & 0x400) == 0)
                    {
                        ViewModel.BackToZeroStatus = "回零中";
                    }
                    else if ((statusWordRx & 0x1400) == 0x1400)
                    {
                        ViewModel.BackToZeroStatus = "回零完成";
                    }
                    else if ((statusWordRx & 0x2000) == 0x2000)
                    {
                        ViewModel.BackToZeroStatus = "回零错误";
                    }
                }
                else
                {
                    ViewModel.BackToZeroStatus = string.Empty;
                }

                // Bit 12 (0x1000) is homing complete and bit 13 (0x2000) is homing error. Outside
                // mode 6 these flags are cleared below.
                ViewModel.ArriveTagitValue = pdoClient.IsArriveTarget();

                // For example, status word 0x1437 sets BackToZeroComplete, because bit 12 is set,
                // and leaves BackToZeroFault false, because bit 13 is clear.
                ViewModel.BackToZeroComplete = (statusWordRx & 0x1000) == 0x1000;
                ViewModel.BackToZeroFault = (statusWordRx & 0x2000) == 0x2000;
            }
            else
            {
                ViewModel.ArriveTagitValue = false;
                ViewModel.BackToZeroComplete = false;
                ViewModel.BackToZeroFault = false;
                ViewModel.BackToZeroStatus = string.Empty;
            }

            // Bit 11 (0x800, internal limit) and bit 3 (8, fault) are read in any mode.
            ViewModel.InternalLimit = (statusWordRx & 0x800) == 0x800;
            ViewModel.Fault = (statusWordRx & 8) == 8;

            // The running direction can be edited only while pdoClient reports the drive as not
            // enabled.
            ViewModel.IsMotorRunningDirectionEnable = !pdoClient.IsEnable();

            /** 回零到达位置的标记位 */
            if (ViewModel.ArriveTagitValue)
            {
                if (!this.arriveTargetFlag)
                {
                    // Posted through ViewDispatcher, so the command notification is raised there
                    // rather than inline on the caller's thread.
                    ViewDispatcher.BegingInvoke(() =>
                    {
                        this.ViewModel.BackToZeroCommand.RaiseCanExecuteChanged();
                    });
                    this.arriveTargetFlag = true;
                }
                this.unArriveTargetFlag = false;
            }
            else
            {
                if (!this.unArriveTargetFlag)
                {
                    ViewDispatcher.BegingInvoke(() =>
                    {
                        this.ViewModel.BackToZeroCommand.RaiseCanExecuteChanged();
                    });
                    this.unArriveTargetFlag = true;
                }
                this.arriveTargetFlag = false;
            }
        }

        /// <summary>
        /// 更新命令状态
        /// </summary>
        public void UpdateCommandStatus()
        {
            // Uses the mode being sent (ModesOfOperTx), not the displayed mode that
            // UpdateControlStatus reads, so commands follow the requested mode.
            IsCommandEnable = (MotionSimulatorMode)pdoClient.ModesOfOperTx == MotionSimulatorMode.HM;
            ViewModel.IsSelected = (MotionSimulatorMode)pdoClient.ModesOfOperTx == MotionSimulatorMode.HM;
            ViewModel.BackToZeroCommand.RaiseCanExecuteChanged();
            ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 关闭命令状态
        /// </summary>
        public void DisableCommandStatus()
        {
            IsCommandEnable = false;
            ViewModel.BackToZeroCommand.RaiseCanExecuteChanged();
            ViewModel.DownloadCommand.RaiseCanExecuteChanged();
            ViewModel.SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// 刷新对象值
        /// </summary>
        private void RefreshParameterValue()
        {
            // The status word is split into fields by the object controller; there must be at
            // least one field per status slot in the view model.
            var p = objController.GetStatusParameter();
            var fields = objController.GetStatusFields(p.Value.Integer);
            for (int i = 0; i < ViewModel.StatusParameters.Count; i++)
            {
                ViewModel.StatusParameters[i].Value = fields[i].Value;
            }

            p = objController.GetHomeMethodParameter();
            // Stores the list index, not the method number. A number missing from the list gives
            // -1.
            ViewModel.HomeMethodParameter.Value = GetBackToZeroIndex(p.Value.ToInt32());

            var motions = objController.GetMotionParameters();
            for (int i = 0; i < motions.Count; i++)
            {
                ViewModel.MotionParameters[i].Value = motions[i].Value.ToString();
            }

            var limits = objController.GetLimitParameters();
            for (int i = 0; i < limits.Count; i++)
            {
                ViewModel.LimitParameters[i].Value = limits[i].Value.ToString();
            }

            p = objController.GetDirectionParameter();
            // Collapses bits 5 to 7 to 0 or 1 with the same rule as OnSlaveObjectValueChanged.
            // Download writes 1 back as 0xE0.
            ViewModel.DirectionParameter.Value = (p.Value.ToInt32() & 0xE0) >= 128 ? 1 : 0;

            p = objController.GetZWidthParameter();
            if (p != null)
            {
                ViewModel.ZWidthParameter.Value = p.Value.ToString();
            }

            // Lets the function-option controller refresh its hex text and per-bit fields from the
            // same upload.
            funcController.RefreshValue();
        }

        /// <summary>
        /// 上传
        /// </summary>
        public void Upload()
        {
            try
            {
                // Reads from the drive first. If this or the refresh throws, the exception is
                // swallowed and the view keeps its old values.
                objController.Upload();
                // With the flag off, the Value changes made by the refresh reach the handlers here
                // and in the function controller, but they return without downloading.
                // OnBackToZeroChanged still updates the diagram number.
                ViewModel.EnableValidate = false;
                RefreshParameterValue();
                ViewModel.EnableValidate = true;
            }
            catch (Exception)
            {
                ViewModel.EnableValidate = true;
            }
        }

        /// <summary>
        /// 下载
        /// </summary>
        public void Download()
        {
            // Copies every view-model value into its parameter object, then sends them all in one
            // objController.Download call.
            ViewModel.EnableValidate = true;
            var p = objController.GetHomeMethodParameter();
            p.Value = new UserValue(GetBackToZeroNumber(ViewModel.HomeMethodParameter.Value));

            var motions = objController.GetMotionParameters();
            for (int i = 0; i < motions.Count; i++)
            {
                motions[i].Value = new UserValue(ViewModel.MotionParameters[i].Value);
            }

            var limits = objController.GetLimitParameters();
            for (int i = 0; i < limits.Count; i++)
            {
                limits[i].Value = new UserValue(ViewModel.LimitParameters[i].Value);
            }

            p = objController.GetDirectionParameter();
            // A direction of 0 writes 0, and any other value writes 0xE0, setting bits 5 to 7.
            p.Value = new UserValue(ViewModel.DirectionParameter.Value == 0 ? 0 : 0xE0);

            p = objController.GetZWidthParameter();
            if (p != null)
            {
                p.Value = new UserValue(ViewModel.ZWidthParameter.Value);
            }

            // Puts the function-option text into its parameter before the batch download, so it is
            // sent together with the rest.
            funcController.Save();

            objController.Download();
            ViewModel.EnableValidate = true;
        }

        /// <summary>
        /// 回零
        /// </summary>
        public void BackToZero()
        {
            // Starting the homing run is left to pdoClient with the BackToZero action.
            pdoClient.Run(PdoAction.BackToZero);
        }

        List<UserOption> CreateBackToZeroList()
        {
            List<UserOption> list = new List<UserOption>();
            // The resource is CSV text: the first line is a header and is skipped, and each
            // following line holds a method number and a name.
            using (var reader = new StringReader(Resources.ECHoming))
            {
                String line = reader.ReadLine();
                // An empty resource gives an empty list.
                if (String.IsNullOrEmpty(line)) return list;
                // Reading stops at the first empty line, so a blank line ends the list even if
                // rows follow it.
                while (!String.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    var csv = CSVParser.Parse(line, ',');
                    // Int32.Parse throws on a non-numeric first column, which would abort the
                    // constructor.
                    var value = csv.GetField<int>(0, (s) => Int32.Parse(s));
                    var name = csv.GetField(1);
                    list.Add(new UserOption(value, name));
                }
            }
            return list;
        }

        private void OnTriggerHomeMethod()
        {
            var p = objController.GetHomeMethodParameter();
            p.Value = new UserValue(GetBackToZeroNumber(ViewModel.HomeMethodParameter.Value));

            // Downloads only the home method parameter, right after the selection changes.
            objController.Download(p);
        }

        /// <summary>
        /// 监听参数是否更改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTriggerMotionParameter(Object sender, PropertyChangedEventArgs e)
        {
            /** 如果禁用参数更新状态，那么返回 */
            if (!ViewModel.EnableValidate)
            {
                return;
            }

            // The sender is a view-model slot, and its position in MotionParameters is the
            // position of its parameter in the object controller's list.
            var motion = (UserParameterViewModel<String>)sender;
            var index = ViewModel.MotionParameters.IndexOf(motion);
            if (index == -1) return;

            var motions = objController.GetMotionParameters();
            // Slots without a matching parameter are ignored.
            if (index >= motions.Count) return;
            var p = motions[index];
            p.Value = new UserValue(ViewModel.MotionParameters[index].Value);

            objController.Download(p);
        }

        private void OnTriggerLimitParameter(Object sender, PropertyChangedEventArgs e)
        {
            /** 如果禁用参数更新状态，那么返回 */
            if (!ViewModel.EnableValidate)
            {
                return;
            }

            // Same lookup as for motion parameters, using the limit lists.
            var limit = (UserParameterViewModel<String>)sender;
            var index = ViewModel.LimitParameters.IndexOf(limit);
            if (index == -1) return;

            var limits = objController.GetLimitParameters();
            if (index >= limits.Count) return;
            var p = limits[index];
            p.Value = new UserValue(ViewModel.LimitParameters[index].Value);

            objController.Download(p);
        }

        private void OnTriggerDirectionParameter(Object sender, PropertyChangedEventArgs e)
        {
            /** 如果禁用参数更新状态，那么返回 */
            if (!ViewModel.EnableValidate)
            {
                return;
            }

            var p = objController.GetDirectionParameter();

            // Same 0 or 0xE0 encoding as in Download.
            p.Value = new UserValue(ViewModel.DirectionParameter.Value == 0 ? 0 : 0xE0);

            objController.Download(p);
        }

        private void OnTriggerZWidthParameter(Object sender, PropertyChangedEventArgs e)
        {
            /** 如果禁用参数更新状态，那么返回 */
            if (!ViewModel.EnableValidate)
            {
                return;
            }

            // Only the visible field raises this; its parameter is null when the device has none.
            var p = objController.GetZWidthParameter();

            p.Value = new UserValue(ViewModel.ZWidthParameter.Value);

            objController.Download(p);
        }

        /// <summary>
        /// 根据索引值返回回零编号
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private Int32 GetBackToZeroNumber(Int32 index)
        {
            // An out-of-range index, such as -1 from GetBackToZeroIndex, maps to method number 0.
            if (index < 0 || index >= ViewModel.BackToZeroMethodList.Count)
            {
                return 0;
            }
            return ViewModel.BackToZeroMethodList[index].Value;
        }

        /// <summary>
        /// 根据回零编号返回索引
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private Int32 GetBackToZeroIndex(Int32 number)
        {
            // FindIndex returns -1 when no entry has that number.
            return ViewModel.BackToZeroMethodList.FindIndex(u => u.Value == number);
        }

        private void OnBackToZeroChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Updated even while EnableValidate is off, so the shown method number follows
            // uploaded values.
            ViewModel.BackToZeroMethodNumber = GetBackToZeroNumber(ViewModel.HomeMethodParameter.Value);
            // The value set during Upload only changes the diagram; it is not written back.
            if (!ViewModel.EnableValidate)
            {
                return;
            }
            OnTriggerHomeMethod();
        }

        /// <summary>
        /// Runs before a new motion value is applied: an input that ControllerUtil.Validate rejects
        /// for the parameter's object is cancelled, so no change event and no download follow.
        /// </summary>
        private void OnValidateMotionParameter(Object sender, PropertyValidatingEventArgs e)
        {
            // While loading, the check is skipped, so uploaded values are accepted without being
            // checked.
            if (!ViewModel.EnableValidate)
            {
                return;
            }

            var motion = (UserParameterViewModel<String>)sender;
            var index = ViewModel.MotionParameters.IndexOf(motion);
            if (index == -1) return;

            var motions = objController.GetMotionParameters();
            if (index >= motions.Count) return;
            var p = motions[index];

            e.CancelChanged = !ControllerUtil.Validate(p.Object, (String)e.NewValue);
        }

        /// <summary>
        /// Same check as OnValidateMotionParameter, for the limit parameters.
        /// </summary>
        private void OnValidateLimitParameter(Object sender, PropertyValidatingEventArgs e)
        {
            if (!ViewModel.EnableValidate)
            {
                return;
            }

            var limit = (UserParameterViewModel<String>)sender;
            var index = ViewModel.LimitParameters.IndexOf(limit);
            if (index == -1) return;

            var limits = objController.GetLimitParameters();
            if (index >= limits.Count) return;
            var p = limits[index];

            e.CancelChanged = !ControllerUtil.Validate(p.Object, (String)e.NewValue);
        }
    }
}
