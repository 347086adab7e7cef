/*
 * Manages firmware download over EtherCAT FoE and state changes for the slaves picked in a list.
 * Initialize fills Slaves from the known scanned slaves and starts a 100 ms timer. On each tick
 * the timer polls every slave's state and reads the download progress counters from unmanaged
 * memory. OpenFile loads the version rules from fs.xml, stores the chosen path and hooks the
 * completion handlers. Update then works out the packet count and runs the batched download on a
 * background task, with each selected slave checked against the rules and sent to UpdateSlave.
 * UpdateSlave and the timer share the foePackets map under foePacketsLock.
 */
using Evmenex.EtherCAT.Interop;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Properties;
using Microsoft.Win32;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.IO;
using System.Timers;
using System.Windows;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// FOE视图模型
    /// </summary>
    public class FOEViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 父元素
        /// </summary>
        readonly NetworkingObjectsViewModel parent;

        /// <summary>
        /// 初始化<see cref="FOEViewModel"/>
        /// 类的新实例
        /// </summary>
        /// <param name="parent">父元素</param>
        public FOEViewModel(NetworkingObjectsViewModel parent)
        {
            // A null parent is rejected at once, since the download and its completion handlers
            // reach the connection view model and EnableClick through it.
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));
            this.parent = parent;

            // The timer is only set up here and is started by Initialize; System.Timers.Timer
            // raises Elapsed on a thread-pool thread, not on the UI thread.
            Slaves = new ObservableCollection<FOESlaveViewModel>();
            timer = new System.Timers.Timer();
            timer.Interval = 100;
            timer.Elapsed += Timer_Elapsed;
            // Only an admin user gets the view enabled; other users get false.
            IsEnable = AppUser.Default.IsAdmin();
        }

        /// <summary>
        /// 属性改变事件
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// FOE开始事件
        /// </summary>
        public event EventHandler FOEBegin;

        /// <summary>
        /// FOE完成事件.
        /// </summary>
        public event EventHandler FOEComplete;

        /// <summary>
        /// 当FOE开始时发生
        /// </summary>
        protected void InvokeFOEBegin()
        {
            // The event is raised only when it has subscribers, so raising it with no handler
            // attached does nothing.
            if (FOEBegin != null)
            {
                FOEBegin(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 当FOE完成时发生
        /// </summary>
        protected void InvokeFOEComplete()
        {
            // This runs on the UI thread because UpdateFoeFileTask calls it through
            // ViewDispatcher, and the handlers it reaches show dialogs.
            if (FOEComplete != null)
            {
                FOEComplete(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 从机列表
        /// </summary>
        public ObservableCollection<FOESlaveViewModel> Slaves { get; set; }
        /// <summary>
        /// 被选中的从机
        /// </summary>
        public FOESlaveViewModel SelectedSlave { get; set; }
        /// <summary>
        /// 被选中的从机改变时
        /// </summary>
        internal void OnSelectedSlaveChanged()
        {
            // With nothing selected the tri-state box is cleared to null and disabled; setting
            // null also makes OnSelectAllChanged return without touching any slave.
            if (SelectedSlave == null)
            {
                IsSelectAllChecked = null;
                CanSelectAll = false;
                return;
            }
            // The box state is taken from every slave in the list, whatever its PID: true if all
            // are ticked, false if none are, null for a mix.
            if (Slaves.All(s => s.IsSelected))
            {
                IsSelectAllChecked = true;
            }
            else if (Slaves.All(s => !s.IsSelected))
            {
                IsSelectAllChecked = false;
            }
            else
            {
                IsSelectAllChecked = null;
            }

            CanSelectAll = true;

        }
        /// <summary>
        /// 固件文件路径.
        /// </summary>
        public string FirmwarePath { get; set; }

        /// <summary>
        /// 密码.
        /// </summary>
        public uint Password { get; set; }

        /// <summary>
        /// 同时升级的最大从机数.
        /// </summary>
        public int MaxFOEUpdate { get; set; }

        /// <summary>
        /// 是否允许操作.
        /// </summary>
        public bool IsOperationEnable { get; set; } = true;

        /// <summary>
        /// 是否全选.可以为空.
        /// </summary>
        [OnChangedMethod(nameof(OnSelectAllChanged))]
        public bool? IsSelectAllChecked { get; set; }
        /// <summary>
        /// 当全选改变时，需要同步到所有产品ID相同的从机.
        /// </summary>
        private void OnSelectAllChanged()
        {
            // PropertyChanged.Fody calls this through OnChangedMethod whenever IsSelectAllChecked
            // changes, including when OnSelectedSlaveChanged sets it.
            if (SelectedSlave == null)
                return;
            if (IsSelectAllChecked == null)
                return;
            if (IsSelectAllChecked.Value)
            {
                foreach (var s in Slaves)
                {
                    // Only slaves whose product ID equals the selected slave's PID are ticked;
                    // slaves of other products keep their state.
                    if (s.PID == SelectedSlave.PID)
                    {
                        s.IsSelected = true;
                    }
                }
            }
            else if (!IsSelectAllChecked.Value)
            {
                foreach (var s in Slaves)
                {
                    if (s.PID == SelectedSlave.PID)
                    {
                        s.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 是否可以全选择.
        /// </summary>
        public bool CanSelectAll { get; set; }

        /// <summary>
        /// 是否启用.
        /// </summary>
        public bool IsEnable { get; set; } = true;
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="slaves"></param>
        public void Initialize(IEnumerable<SlaveViewModel> slaves)
        {
            // Reset empties the list and clears the firmware path first, so each call rebuilds the
            // list from scratch.
            Reset();
            foreach (var s in slaves)
            {
                // Slaves flagged Unknown are left out, so they never appear in the list and can't
                // be updated.
                if (s.Unknown == false)
                {
                    var svm = new FOESlaveViewModel();
                    svm.Number = s.Number;
                    svm.Name = s.Name;
                    svm.PID = s.PID;
                    svm.Version = s.Version;
                    // Boot support is looked up from the slave information table by PID and
                    // version, and later gates Boot requests in ETHERCATStateMachine.
                    svm.IsSupportBoot = SlaveInformationManager.Default.GetInfo(s.PID, s.Version).IsSupportBoot;
                    Slaves.Add(svm);
                }
            }
            // Polling begins only once the list is filled; calling Initialize again on a running
            // timer just leaves it enabled.
            timer.Start();
        }
        /// <summary>
        /// 复位
        /// </summary>
        public void Reset()
        {
            Slaves.Clear();
            FirmwarePath = string.Empty;
        }
        /// <summary>
        /// 固件检测
        /// </summary>
        bool CheckFirmware(FOESlaveViewModel svm, string firmware)
        {
            // Decides whether a firmware may go to a slave. Rules are applied only when
            // FirmwarePath is a .cpf package; a plain firmware file always passes.
            var productID = svm.PID;
            int driverVersion = svm.Version.DriverVersion;
            int fpgaVersion = svm.Version.FPGAVersion;
            var firmwareName = String.Empty;
            if (Path.GetExtension(FirmwarePath) == _cpfExt)
            {
                // For a package, the firmware path is the temporary "name.123" file from
                // GetFirmware, so stripping the extension gives the entry name used in fs.xml.
                firmwareName = Path.GetFileNameWithoutExtension(firmware);
                var condition = firmwareSwitch.Conditions.FirstOrDefault(c => productID == c.ProductID && firmwareName == c.FirmwareName);
                if (condition == null)
                {
                    // A product/firmware pair with no rule in fs.xml is allowed.
                    return true;
                }
                var version = 0;
                // CM rules compare against the slave's FPGA version and C1 rules against its
                // driver version; any other type leaves version at 0.
                switch (condition.FirmwareType)
                {
                    case FirmwareType.CM:
                        version = fpgaVersion;
                        break;
                    case FirmwareType.C1:
                        version = driverVersion;
                        break;
                }
                // The range is inclusive: with minimum 10 and maximum 20, version 20 passes and 21
                // fails, and a 0 from an unmatched type fails whenever the minimum is above 0.
                if (version < condition.DeviceMinimumVersion || version > condition.DeviceMaximumVersion)
                {
                    return false;
                }
                return true;
            }
            return true;

        }
        /// <summary>
        /// 升级固件任务
        /// </summary>
        /// <param name="path">固件路径</param>
        void UpdateFoeFileTask(string path)
        {
            try
            {
                // Status polling is stopped and both the parent and this view are disabled for the
                // whole download, so no other bus operation runs meanwhile.
                SlaveStatusManager.Default.Stop();
                parent.EnableClick = false;
                IsOperationEnable = false;
                List<Task> tasks = new List<Task>();
                List<FOESlaveViewModel> foeSlaves = new List<FOESlaveViewModel>();

                // Only slaves ticked at the moment the task starts are updated; later changes to
                // the ticks do not affect this run.
                for (int i = 0; i < Slaves.Count; i++)
                {
                    if (Slaves[i].IsSelected)
                    {
                        foeSlaves.Add(Slaves[i]);
                    }
                }
                // If the selection fits within the configured limit, every slave downloads in
                // parallel in one group; otherwise the selection is split into batches.
                if (foeSlaves.Count <= Settings.Default.MaxFOEUpdate)
                {
                    foreach (var foeSlave in foeSlaves)
                    {
                        // Slaves that fail the version rules get a mismatch message and no task;
                        // the others each get their own background task.
                        if (CheckFirmware(foeSlave, path))
                        {
                            tasks.Add(Task.Run(() => UpdateSlave(foeSlave, path)));
                        }
                        else
                            foeSlave.DownloadStatus = "固件不匹配";
                    }
                    // The background thread blocks until every download in the group has ended.
                    Task.WhenAll(tasks).Wait();
                }
                else
                {
                    // The outer loop has no step of its own; the inner loop moves i forward. For 5
                    // slaves and a limit of 2 the batches are [0,1], [2,3] and [4], each waited
                    // for before the next starts.
                    for (int i = 0; i < foeSlaves.Count;)
                    {
                        tasks.Clear();
                        for (int j = 0; (j < Settings.Default.MaxFOEUpdate) & (i < foeSlaves.Count); j++, i++)
                        {
                            // A local declared inside the loop gives each task lambda its own
                            // slave, not the value i has later.
                            FOESlaveViewModel foeSlave = foeSlaves[i];
                            if (CheckFirmware(foeSlave, path))
                            {
                                tasks.Add(Task.Run(() => UpdateSlave(foeSlave, path)));
                            }
                            else
                                foeSlave.DownloadStatus = "固件不匹配";
                        }
                        Task.WhenAll(tasks).Wait();
                    }
                }
                // After all batches the network is released and the thread waits 2 s before the
                // finally block signals completion.
                parent.ConnectVM.FreeNetworkNow();
                Thread.Sleep(2000);
            }
            catch (Exception exc)
            {
                // Any exception is traced and shown in a message box; the finally block still
                // re-enables the UI.
                Trace.TraceError(exc.ToString());
                Operation.ShowError("Node Master Studio", exc.Message);
            }
            finally
            {
                // Controls are re-enabled and FOEComplete is raised on the UI thread whether the
                // download succeeded or failed.
                IsOperationEnable = true;
                parent.EnableClick = true;
                ViewDispatcher.Invoke(() => InvokeFOEComplete());
            }
        }
        /// <summary>
        /// 升级固件
        /// </summary>
        /// <param name="path">固件路径</param>
        public void Update(string path)
        {
            // A missing file gets an information message and returns before FOEBegin, so no
            // completion event follows.
            if (File.Exists(path) == false)
            {
                Operation.ShowInfomation("Node Master Studio", $"{path}不存在!");
                return;
            }
            //获取FoeFrameLength
            var foeFrameLength = -1;
            foreach (var slave in Slaves)
            {
                if (slave.IsSelected)
                {
                    // The frame length is taken from the first ticked slave only; if nothing is
                    // ticked it stays -1.
                    foeFrameLength = SlaveInformationManager.Default.GetInfo(slave.PID, slave.Version).FOEFrameLength;
                    break;
                }
            }
            // 12 is taken off the frame length to get the data bytes per packet. E.g. 1024 leaves
            // 1012; a 5000-byte file gives 4 rem 952, so 5 packets.
            foeFrameLength -= 12;
            var fileInfo = new FileInfo(path);
            long remain;
            // The packet count is truncated to 16 bits, matching the 16-bit counter that
            // UpdateSlave hands to the download routine.
            ushort quotient = (ushort)Math.DivRem(fileInfo.Length, foeFrameLength, out remain);
            if (remain > 0)
                quotient++;
            // totalPacket is the denominator the timer uses to turn each slave's counter into
            // progress.
            totalPacket = quotient;
            // Counters from an earlier run are dropped from the map before new downloads register
            // theirs.
            foePackets.Clear();
            // FOEBegin fires on the calling thread before the download starts; Update itself
            // returns at once and does not wait for the background task.
            InvokeFOEBegin();
            Task.Run(() => UpdateFoeFileTask(path));
        }
        private void OnFoeComplete(object sender, EventArgs e)
        {
            // Offers to drop the drives and rescan after a download; a rescan uses the configured
            // number of connect tries.
            if (Operation.ShowQuestion("Node Master Studio", "是否断开驱动器并重新扫描？"))
            {
                parent.ConnectVM.RefreshSlaveDevice(Settings.Default.ConnectMaxTries);
            }
        }
        private void OnCpfComplete(object sender, EventArgs e)
        {
            try
            {
                // GetFirmware rebuilds each temporary path, and it also writes the file again
                // before it is deleted here.
                foreach (var firmware in GetFirmwares().Select(opt => GetFirmware(opt.Value)))
                {
                    if (File.Exists(firmware))
                    {
                        File.Delete(firmware);
                    }
                }
            }
            catch (IOException exc)
            {
                // Files that can't be deleted are only traced, so a failed cleanup never reaches
                // the user.
                Trace.TraceError(exc.Message);
            }
            catch (UnauthorizedAccessException exc)
            {
                Trace.TraceError(exc.Message);
            }
        }
        /// <summary>
        /// 打开固件文件
        /// </summary>
        public void OpenFile()
        {
            // The version rules are reloaded from fs.xml each time the dialog opens, before the
            // user picks a file.
            LoadFirmwareCondtion();
            if (Operation.OpenFirmwareFileDialog(out string path))
            {
                FirmwarePath = path;
                if (Path.GetExtension(path) == _cpfExt)
                {
                    // A package is opened through the native Cpf library, and its handle is kept
                    // in cpfId for the firmware list and extraction.
                    LoadCpf(path);
                    // Removing before adding keeps exactly one subscription however many files are
                    // opened; a plain file drops the package cleanup.
                    FOEComplete -= OnCpfComplete;
                    FOEComplete += OnCpfComplete;
                }
                else
                {
                    FOEComplete -= OnCpfComplete;
                }
                // The rescan prompt is attached for both file types, after any package cleanup
                // handler, so cleanup runs first.
                FOEComplete -= OnFoeComplete;
                FOEComplete += OnFoeComplete;
            }
        }
        private const string _cpfExt = ".cpf";
        /// <summary>
        /// Handle of the loaded package in the native library; -1 until a package is loaded.
        /// </summary>
        private int cpfId = -1;
        /// <summary>
        /// Rules from fs.xml, replaced whole by LoadFirmwareCondtion and read by CheckFirmware.
        /// </summary>
        private FirmwareSwitch firmwareSwitch = new FirmwareSwitch();
        private void LoadCpf(string path)
        {
            // The handle is reset before the by-ref call so the native loader receives -1 and
            // writes back the new handle.
            cpfId = -1;
            Cpf.LoadCpf(path, ref cpfId);
        }
        /// <summary>
        /// 获取固件
        /// </summary>
        /// <returns></returns>
        public List<UserOption> GetFirmwares()
        {
            var firmwares = new List<UserOption>();
            var path = FirmwarePath;
            if (Path.GetExtension(path) == _cpfExt)
            {
                // A package yields one option per entry, with its index as value and its name
                // without extension; names are read into a 256-character buffer.
                var count = Cpf.GetFirmwareCount(cpfId);
                for (int i = 0; i < count; i++)
                {
                    var builder = new StringBuilder(256);
                    Cpf.GetFirmwareName(cpfId, i, builder.Capacity, builder);
                    firmwares.Add(new UserOption(i, Path.GetFileNameWithoutExtension(builder.ToString())));
                }
            }
            else
            {
                // A plain file yields a single option with index 0, named after the file.
                firmwares.Add(new UserOption(0, Path.GetFileNameWithoutExtension(path)));
            }
            return firmwares;
        }
        /// <summary>
        /// 获取固件
        /// </summary>
        /// <param name="index">索引</param>
        /// <returns></returns>
        public string GetFirmware(int index)
        {
            string path = String.Empty;
            if (Path.GetExtension(FirmwarePath) == _cpfExt)
            {
                // The package entry is written to the temp folder as "name.123", and that path is
                // returned for Update to download.
                var temp = Path.GetTempPath();
                var builder = new StringBuilder(256);
                Cpf.GetFirmwareName(cpfId, index, builder.Capacity, builder);
                path = Path.Combine(temp, Path.GetFileNameWithoutExtension(builder.ToString()) + ".123");
                Cpf.SaveFirmware(cpfId, index, path);
            }
            else
            {
                // For a plain file the index is ignored and the chosen path is returned as is.
                path = FirmwarePath;
            }
            return path;
        }
        /// <summary>
        /// Each of these five methods asks ChangeSlaveState to drive every ticked slave to one
        /// target state.
        /// </summary>
        public void InitSlave()
        {
            ChangeSlaveState(SlaveStatus.Init);
        }
        public void BootSlave()
        {
            ChangeSlaveState(SlaveStatus.Boot);
        }
        public void PreOpSlave()
        {
            ChangeSlaveState(SlaveStatus.PreOperation);
        }
        public void SafeOpSlave()
        {
            ChangeSlaveState(SlaveStatus.SafeOperation);
        }
        public void OperSlave()
        {
            ChangeSlaveState(SlaveStatus.Operation);
        }
        /// <summary>
        /// 检查选中的从站是否处于引导状态
        /// </summary>
        /// <returns></returns>
        public bool CheckSlaveBoot()
        {

            // Returns true only if every ticked slave last polled as Boot; with no slave ticked it
            // returns true.
            bool result = true;
            foreach (var slave in Slaves)
            {
                if (slave.IsSelected)
                {
                    if (slave.StatusCode != (int)SlaveStatus.Boot)
                        result = false;
                }
            }
            return result;
        }
        void ChangeSlaveState(SlaveStatus status)
        {
            // Ticked slaves are changed one after another by descending Number, each from its last
            // polled state and finished before the next starts.
            foreach (var vm in Slaves.OrderByDescending(s => s.Number))
            {
                if (vm.IsSelected)
                {
                    ETHERCATStateMachine((SlaveStatus)vm.StatusCode, status, vm);
                }
            }
        }
        private void ETHERCATStateMachine(SlaveStatus original, SlaveStatus target, FOESlaveViewModel vm)
        {
            // A slave already in the target state is left alone and its status text is not
            // changed.
            if (original == target) return;

            // Slaves without boot support are refused the Boot target before any transition is
            // attempted.
            if ((vm.IsSupportBoot == false) && (target == SlaveStatus.Boot))
            {
                vm.DownloadStatus = $"不支持“引导”操作";
                return;
            }
            var current = original;
            // next starts as Init, so a current state that matches none of the branches is sent to
            // Init on the first pass.
            SlaveStatus next = SlaveStatus.Init;
            do
            {
                // Each pass picks one legal hop, as EtherCAT allows Bootstrap only to and from
                // Init and going up only through PreOp and SafeOp. E.g. Op→Boot goes Op→Init→Boot,
                // and Boot→Op goes Boot→Init→PreOp→SafeOp→Op.
                if (current == SlaveStatus.Init)
                {
                    switch (target)
                    {
                        case SlaveStatus.Init:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.Boot:
                            next = SlaveStatus.Boot;
                            break;
                        case SlaveStatus.PreOperation:
                        case SlaveStatus.SafeOperation:
                        case SlaveStatus.Operation:
                            next = SlaveStatus.PreOperation;
                            break;
                    }
                }
                else if (current == SlaveStatus.Boot)
                {
                    switch (target)
                    {
                        case SlaveStatus.Init:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.Boot:
                            next = SlaveStatus.Boot;
                            break;
                        case SlaveStatus.PreOperation:
                        case SlaveStatus.SafeOperation:
                        case SlaveStatus.Operation:
                            next = SlaveStatus.Init;
                            break;
                    }
                }
                else if (current == SlaveStatus.PreOperation)
                {
                    switch (target)
                    {
                        case SlaveStatus.Init:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.Boot:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.PreOperation:
                            next = SlaveStatus.PreOperation;
                            break;
                        case SlaveStatus.SafeOperation:
                        case SlaveStatus.Operation:
                            next = SlaveStatus.SafeOperation;
                            break;
                    }
                }
                else if (current == SlaveStatus.SafeOperation)
                {
                    switch (target)
                    {
                        case SlaveStatus.Init:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.Boot:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.PreOperation:
                            next = SlaveStatus.PreOperation;
                            break;
                        case SlaveStatus.SafeOperation:
                            next = SlaveStatus.SafeOperation;
                            break;
                        case SlaveStatus.Operation:
                            next = SlaveStatus.Operation;
                            break;
                    }
                }
                else if (current == SlaveStatus.Operation)
                {
                    switch (target)
                    {
                        case SlaveStatus.Init:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.Boot:
                            next = SlaveStatus.Init;
                            break;
                        case SlaveStatus.PreOperation:
                            next = SlaveStatus.PreOperation;
                            break;
                        case SlaveStatus.SafeOperation:
                            next = SlaveStatus.SafeOperation;
                            break;
                        case SlaveStatus.Operation:
                            next = SlaveStatus.Operation;
                            break;
                    }
                }
                // The loop stops at the first failed hop with a failure message and leaves the
                // slave at whatever state it had reached.
                if (ChangeSlaveStatus(vm, next))
                    current = next;
                else
                {
                    vm.DownloadStatus = "切换状态失败!";
                    return;
                }
            } while (current != target);
            vm.DownloadStatus = "切换状态成功!";
        }
        private bool ChangeSlaveStatus(FOESlaveViewModel vm, SlaveStatus status)
        {
            bool result;
            int slave = vm.Number;
            // Maps a target state to the matching Operation call on the slave Number; an unlisted
            // state counts as failure.
            switch (status)
            {
                case SlaveStatus.Init:
                    result = Operation.InitSlave(slave);
                    break;
                case SlaveStatus.Boot:
                    result = Operation.BootSlave(slave);
                    break;
                case SlaveStatus.PreOperation:
                    result = Operation.PreOpSlave(slave);
                    break;
                case SlaveStatus.SafeOperation:
                    result = Operation.SafeOpSlave(slave);
                    break;
                case SlaveStatus.Operation:
                    result = Operation.OperSlave(slave);
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// 当升级单个从机时发生
        /// </summary>
        /// <param name="vm">从机视图模型</param>
        /// <param name="path">固件文件路径</param>
        private void UpdateSlave(FOESlaveViewModel vm, string path)
        {
            IntPtr packets;
            Stopwatch sw;
            Ret ret;
            try
            {
                // Clears any status text left over from an earlier run before this slave's
                // download begins.
                vm.DownloadStatus = string.Empty;
                // A zeroed 2-byte counter in unmanaged memory is handed to the download routine;
                // the timer reads it through foePackets, keyed by slave Number.
                packets = Marshal.AllocHGlobal(2);
                Marshal.WriteInt16(packets, 0);
                lock (foePacketsLock)
                {
                    foePackets.Add(vm.Number, packets);
                }
                // A slave not yet in Boot is asked to enter it, then given 1 s before the
                // download; if the request fails, the download is skipped.
                if (vm.StatusCode != (int)SlaveStatus.Boot)
                {
                    if (!Operation.BootSlave(vm.Number))
                    {
                        vm.DownloadStatus = $"从站\"引导\"模式未启动";
                        return;
                    }
                    Thread.Sleep(1000);
                }
                int slave = vm.Number;
                sw = new Stopwatch();
                sw.Start();
                ret = Operation.UpdateFoe(slave, path, Path.GetFileName(path), Password, packets);
                sw.Stop();
                Trace.TraceInformation("{0}-{1},wkc:{2},errorcode:{3}", vm.Name, vm.Number, ret.wkc, ret.abort_code);
                // Success needs a working counter above 0 and abort code 0; any other result is
                // reported with its abort code in hex plus a text from the table below.
                if ((ret.wkc > 0) && (ret.abort_code == 0))
                {
                    vm.DownloadStatus = $"下载用时 {sw.Elapsed.ToString(@"hh\:mm\:ss")}。固件升级成功!请切换状态机到初始化重启设备.然后重新扫描连接设备.";
                }
                else
                {
                    string msg;
                    switch (ret.abort_code)
                    {
                        case 0:
                            msg = "无错误";
                            break;
                        case 0x8000:
                            msg = "一般错误";
                            break;
                        case 0x8001:
                            msg = "不支持的服务";
                            break;
                        case 0x8002:
                            msg = "文件密码错误";
                            break;
                        case 0x8003:
                            msg = "Flash编程越界";
                            break;
                        case 0x8004:
                            msg = "文件名称非法或者名称过长";
                            break;
                        case 0x8005:
                            msg = "FOE报文序列错误";
                            break;
                        case 0x8006:
                            msg = "FOE未结束";
                            break;
                        case 0x8007:
                            msg = "该产品无法支持该功能";
                            break;
                        case 0x8008:
                            msg = "FOE只能在Bootstrap下运行";
                            break;
                        case 0x8009:
                            msg = "文件无法访问";
                            break;
                        case 0x800A:
                            msg = "文件密码无效";
                            break;
                        case 0x800B:
                            msg = "Flash编程/校验错误";
                            break;
                        case 0x800C:
                            msg = "CRC校验错误";
                            break;
                        case 0x800D:
                            msg = "升级固件与硬件不匹配";
                            break;
                        case 0x800F:
                            msg = "无效代码";
                            break;
                        case 0x8010:
                            msg = "固件与产品不符";
                            break;
                        case 0x8011:
                            msg = "Flash无法写入";
                            break;
                        case 0x8012:
                            msg = "编程的CPU核无法支持";
                            break;
                        case 0x8FF0:
                            msg = "FOE帧长度无效";
                            break;
                        case 0x8FF1:
                            msg = "发送帧和接受帧序列不一致";
                            break;
                        case 0x8FF2:
                            msg = "接收超时";
                            break;
                        case 0x8FFF:
                            msg = "FOE烧录完成";
                            break;
                        default:
                            msg = "不确定的错误";
                            break;
                    }
                    vm.DownloadStatus = $"FoE错误: 0x{ret.abort_code:X}, {msg}。";
                }
            }
            catch (Exception exc)
            {
                // Exceptions are only traced; the finally block still frees the counter and
                // removes it from the map.
                Trace.TraceError(exc.ToString());
            }
            finally
            {
                // The lock keeps the timer from reading this counter while it is being freed.
                lock (foePacketsLock)
                {
                    Marshal.FreeHGlobal(foePackets[vm.Number]);
                    foePackets.Remove(vm.Number);
                }
            }
        }
        private readonly System.Timers.Timer timer;
        /// <summary>
        /// A double, so dividing the 16-bit counter gives a fraction, e.g. 3 of 5 packets gives
        /// 0.6.
        /// </summary>
        private double totalPacket;
        /// <summary>
        /// Maps a slave Number to its unmanaged progress counter; an entry lives from registration
        /// in UpdateSlave until the finally block there frees it.
        /// </summary>
        readonly Dictionary<int, IntPtr> foePackets = new Dictionary<int, IntPtr>();
        readonly object foePacketsLock = new object();
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A copy is walked, since Initialize may refill the list on the UI thread meanwhile.
            foreach (var slvm in Slaves.ToArray())
            {
                // The status table is refreshed once for each slave on every tick.
                SlaveStatusManager.Default.Refresh();
                slvm.StatusCode = SlaveStatusManager.Default.GetSlaveStatus(slvm.Number);//手动事件
                slvm.Status = Operation.GetStatusString(slvm.StatusCode);//手动事件
                lock (foePacketsLock)
                {
                    // Progress is updated only for slaves that have a counter registered in the
                    // map.
                    if (foePackets.ContainsKey(slvm.Number))
                    {
                        ushort packet = (ushort)Marshal.ReadInt16(foePackets[slvm.Number]);
                        slvm.Progress = packet / totalPacket;
                    }
                }
            }
        }
        void LoadFirmwareCondtion()
        {
            // Rules come from fs.xml in the binary directory; if the file is absent the rules are
            // emptied, so CheckFirmware lets every firmware through.
            var file = Path.Combine(Operation.GetBinaryDirectory(), "fs.xml");
            if (!File.Exists(file))
            {
                firmwareSwitch.Conditions.Clear();
                return;
            }
            var serializer = new XmlSerializer(typeof(FirmwareSwitch));
            using (var reader = new StreamReader(file))
            {
                // Deserializing replaces the whole rule object rather than merging into the old
                // rules.
                firmwareSwitch = (FirmwareSwitch)serializer.Deserialize(reader);
            }
        }
    }
}
