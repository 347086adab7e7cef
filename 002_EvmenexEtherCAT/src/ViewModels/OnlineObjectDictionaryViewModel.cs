/*
 * Edits slave object dictionaries online. dataMap holds one SlaveData buffer set per slave number,
 * and objectsDic holds the object view models bound to those buffers. Values move between buffers
 * and drives through Model upload and download calls. Downloads write the selected writable
 * objects and then read them back to check. Save and Load write dataMap to a file and push a
 * loaded file to all drives. Restore resets drives to factory defaults and uploads again. Code
 * throughout assumes slave number n sits at SlaveNavigation[n-1].
 */
using Evmenex.EtherCAT.Device;
using Fluent;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using Evmenex.EtherCAT.Models;
using System.Diagnostics;
using System.Globalization;
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    public class OnlineObjectDictionaryViewModel : ObjectDictionaryEditViewModel
    {
        protected readonly NetworkingObjectsViewModel parent;
        /// <summary>
        /// The same dictionary instance goes to CopyVM and CompareVM, so it is always cleared and
        /// refilled in place and never replaced.
        /// </summary>
        private Dictionary<int, SlaveData> dataMap;
        /// <summary>
        /// Holds the last file-import download. Load returns at once while this task is still
        /// running.
        /// </summary>
        private Task downloadTask;
        /// <summary>
        /// Slaves that had at least one object sent in the last Download call. SaveSelectDevice
        /// saves exactly these.
        /// </summary>
        private List<int> selectDeviceNumbers;
        /// <summary>
        /// Maps slave number to an ObjectCache of selected objects. GetDownloadObject fills it and
        /// Download looks objects up in it by index key.
        /// </summary>
        private Dictionary<int, ObjectCache> downloadObjectCache;
        /// <summary>
        /// The three Progress instances are created on the constructor's thread. Reports made from
        /// background tasks therefore run their handlers on that thread's synchronization context.
        /// </summary>
        private Progress<RestoreResult> _restoreProgress;
        private Progress<ObjectStatusViewModel> _uploadProgress;
        private Progress<int> _refreshNotify;
        /// <summary>
        /// Shared by RestoreDriverAsync and the background RestoreDriver it starts.
        /// </summary>
        private OperationProgressViewModel progressVM;
        private CopyObjectViewModel copyVM;
        private CompareObjectViewModel compareVM;
        /// <summary>
        /// Stays -1 until a filtered UpdateSlaveObjects call succeeds. The four filter fields below
        /// are stored together with it so that a login can rebuild the same view.
        /// </summary>
        private int _selectedSlaveNumber = -1;
        private int _filterindex;
        private int _filtercount;
        private int _filtersubindex;
        private int _filtersubcount;

        public OnlineObjectDictionaryViewModel(NetworkingObjectsViewModel parent)
        {
            this.parent = parent;
            dataMap = new Dictionary<int, SlaveData>();
            selectDeviceNumbers = new List<int>();
            downloadObjectCache = new Dictionary<int, ObjectCache>();
            // Passing dataMap itself lets the copy and compare views see every later refill and
            // Reset.
            CopyVM = new CopyObjectViewModel(parent, dataMap);
            CompareVM = new CompareObjectViewModel(this, dataMap);
            _restoreProgress = new Progress<RestoreResult>();
            _restoreProgress.ProgressChanged += OnProgressChanged;
            _uploadProgress = new Progress<ObjectStatusViewModel>();
            _uploadProgress.ProgressChanged += OnShowUpdateStatus;
            _refreshNotify = new Progress<int>();
            _refreshNotify.ProgressChanged += OnRefreshNotify;
            // A login rebuilds the visible list because admins also see objects that are not
            // Visible.
            AppUser.Default.UserLoged += OnUserLoged;
        }

        public CopyObjectViewModel CopyVM
        {
            get { return copyVM; }
            set
            {
                // Assigning the same instance raises no PropertyChanged.
                if (Equals(copyVM, value))
                    return;
                copyVM = value;
                OnPropertyChanged(nameof(CopyVM));
            }
        }

        public CompareObjectViewModel CompareVM
        {
            get { return compareVM; }
            set
            {
                if (Equals(compareVM, value))
                    return;
                compareVM = value;
                OnPropertyChanged(nameof(CompareVM));
            }
        }

        public void InitializeSlaveData(IEnumerable<SlaveViewModel> slaves)
        {
            // Cleared in place to keep CopyVM and CompareVM pointing at live data. objectsDic is
            // not cleared, so it must not already hold a slave number that is added below, or Add
            // throws.
            dataMap.Clear();

            foreach (SlaveViewModel slavevm in slaves)
            {
                if (slavevm.PID != Operation.InvalidPID)
                {
                    SlaveInformation info = SlaveInformationManager.Default.GetInfo(slavevm.PID, slavevm.Version);
                    // Slaves with no known information get no data. Later methods check
                    // dataMap.ContainsKey and treat such slaves as absent.
                    if (info != null)
                    {
                        SlaveData data = info.CreateData();
                        data.Number = slavevm.Number;
                        // Add throws if two slaves report the same number.
                        dataMap.Add(slavevm.Number, data);

                        List<ObjectItemViewModel> objects = new List<ObjectItemViewModel>();
                        foreach (SlaveObject item in info.ObjectDictionary.Values)
                        {
                            ObjectItemViewModel oi = new ObjectItemViewModel(item, dataMap[slavevm.Number], true);
                            uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                            byte[] buf = dataMap[slavevm.Number].DataDictionary[key];
                            // Writes each object's default value string into its buffer, so every
                            // view model starts at the device default before any upload.
                            Model.SetValueString(item, item.Default, buf);
                            objects.Add(oi);
                        }
                        objectsDic.Add(slavevm.Number, objects);
                    }
                }
            }
        }

        public override void InitializeObjectItems(int number, uint pid, SlaveVersion version)
        {
            // A cached list is reused, so the view models and their bindings to the dataMap
            // buffers survive a switch between slaves.
            if (objectsDic.ContainsKey(number))
            {
                ObjectItems.Clear();
                foreach (ObjectItemViewModel item in objectsDic[number])
                {
                    if (item.Item.Visible)
                    {
                        ObjectItems.Add(item);
                    }
                    else if (AppUser.Default.IsAdmin())
                    {
                        ObjectItems.Add(item);
                    }
                }
            }
            else
            {
                List<ObjectItemViewModel> objects = new List<ObjectItemViewModel>();
                // When the slave information is unknown, an empty list is cached and the slave
                // shows no objects. The list is not built again on later calls.
                if (SlaveInformationManager.Default.GetInfo(pid, version) != null)
                {
                    foreach (var item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary)
                    {
                        // dataMap[number] throws if the slave has no data. UpdateSlaveObjects
                        // checks this before calling.
                        ObjectItemViewModel oi = new ObjectItemViewModel(item.Value, dataMap[number], true);
                        objects.Add(oi);
                    }
                }

                objectsDic.Add(number, objects);
                ObjectItems.Clear();

                foreach (ObjectItemViewModel item in objectsDic[number])
                {
                    if (item.Item.Visible)
                    {
                        ObjectItems.Add(item);
                    }
                    else if (AppUser.Default.IsAdmin())
                    {
                        ObjectItems.Add(item);
                    }
                }
            }
        }

        public bool ExistOfflineSelectedSlave()
        {
            bool bHasOffline = false;

            // Stops at the first selected slave that is offline. Unselected slaves are not
            // checked.
            foreach (var node in SlaveNavigation)
            {
                if (node.Item.IsSelected)
                {
                    if (!SlaveStatusManager.Default.IsSlaveOnline(node.Item.Number))
                    {
                        bHasOffline = true;
                        break;
                    }
                }
            }

            return bHasOffline;
        }

        public bool CheckUploadSelectedItems()
        {
            bool bHasSelected = false;
            bool bHasOffline = false;
            bool bHasValidSlave = false;

            // An offline slave ends the scan and wins over the other checks. For example, with two
            // selected slaves, one online without data and one online with data, the result is
            // true.
            foreach (var node in SlaveNavigation)
            {
                if (node.Item.IsSelected)
                {
                    if (!SlaveStatusManager.Default.IsSlaveOnline(node.Item.Number))
                    {
                        bHasOffline = true;
                        break;
                    }

                    if (dataMap.ContainsKey(node.Item.Number))
                    {
                        bHasValidSlave = true;
                    }
                    bHasSelected = true;
                }
            }

            if (bHasOffline)
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常，请检查从站连接。");
                return false;
            }
            else if (!bHasSelected)
            {
                Operation.ShowInfomation("EtherCAT调试软件", "没有勾选的从站");
                return false;
            }
            else if (!bHasValidSlave)
            {
                Operation.ShowWarning("EtherCAT调试软件", "没有勾选有效从站");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads every object of the slave's information into the matching data buffer and records
        /// one UploadStatus per object. It does not close vm. Cancellation returns silently with
        /// the statuses gathered so far.
        /// </summary>
        public void UploadParameter(SlaveData data, List<UploadStatus> statusItems, CancellationToken cancellationToken, OperationProgressViewModel vm)
        {
            uint pid = data.ProductCode;
            SlaveVersion version = data.Version;

            // The total is the buffer count while the loop runs over the object dictionary, so
            // both need the same number of entries for progress to end at 1. With 200 objects,
            // progress is 0.25 after 50.
            double total = data.DataDictionary.Count;
            double index = 0d;
            foreach (SlaveObject item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary.Values)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                byte[] buf = data.DataDictionary[key];
                SdoResponse response = Model.UploadObjectEx(item, data.Number, buf);
                statusItems.Add(new UploadStatus(data.Number, item, response));
                index = index + 1;
                vm.Progress = index / total;
            }
        }

        public void Upload(OperationProgressViewModel progressVM, ObjectStatusViewModel objectStatusVM, params int[] numbers)
        {
            // Numbers without data are skipped silently. The progress bar restarts at 0 for each
            // slave.
            foreach (int number in numbers)
            {
                if (progressVM.TokenSource.IsCancellationRequested)
                {
                    progressVM.Close();
                    return;
                }

                if (dataMap.ContainsKey(number))
                {
                    uint pid = dataMap[number].ProductCode;
                    SlaveVersion version = dataMap[number].Version;
                    progressVM.Detail = SlaveNavigation[number - 1].Item.Title;
                    double total = dataMap[number].DataDictionary.Count;
                    double index = 0d;
                    foreach (SlaveObject item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary.Values)
                    {
                        if (progressVM.TokenSource.IsCancellationRequested)
                        {
                            progressVM.Close();
                            return;
                        }

                        uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                        byte[] buf = dataMap[number].DataDictionary[key];
                        SdoResponse response = Model.UploadObjectEx(item, number, buf);
                        // Failed objects are logged and listed with their slave title and error
                        // text. Successful ones are marked IsSupport.
                        if (!response.Success)
                        {
                            Trace.TraceWarning("OD{0:X4}-{1:D2} error:0x{2:X}", item.Index, item.SubIndex, response.ErrorCode);
                            objectStatusVM.Objects.Add(new ObjectItemStatusViewModel(SlaveNavigation[number - 1].Item.Title, SlaveNavigation[number - 1].Item.Number, item, response.GetErrorMessage()));
                        }
                        else
                        {
                            item.IsSupport = true;
                        }
                        index = index + 1;
                        progressVM.Progress = index / total;
                    }

                    // View models are refreshed only after all objects of the slave have been read
                    // into the buffers.
                    if (objectsDic.ContainsKey(number))
                    {
                        foreach (ObjectItemViewModel item in objectsDic[number])
                        {
                            item.RefreshValueString();
                        }
                    }
                }
            }

            // Closing here is what ends the dialog that the caller opened.
            progressVM.Close();
        }

        /// <summary>
        /// Runs synchronously without progress or error reporting. The responses are discarded, and
        /// only the buffers and displayed values change.
        /// </summary>
        public void Upload()
        {
            bool bHasSelected = false;
            foreach (var node in SlaveNavigation)
            {
                int number = node.Item.Number;
                if (dataMap.ContainsKey(number))
                {
                    uint pid = dataMap[number].ProductCode;
                    SlaveVersion version = dataMap[number].Version;
                    if (node.Item.IsSelected)
                    {
                        bHasSelected = true;
                        foreach (SlaveObject item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary.Values)
                        {
                            uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                            byte[] buf = dataMap[number].DataDictionary[key];
                            Model.UploadObjectEx(item, number, buf);
                        }

                        if (objectsDic.ContainsKey(number))
                        {
                            foreach (ObjectItemViewModel item in objectsDic[number])
                            {
                                item.RefreshValueString();
                            }
                        }
                    }
                }
            }
            if (!bHasSelected)
                Operation.ShowInfomation("EtherCAT调试软件", "没有勾选的从站");
        }

        public void GetDownloadObject(ObjectDownloadViewModel viewModel)
        {
            // Rebuilt on every call. Each slave gets a cache even when nothing is selected, so its
            // Size counts as 0 in Download.
            downloadObjectCache.Clear();
            foreach (KeyValuePair<int, List<ObjectItemViewModel>> entry in objectsDic)
            {
                if (!downloadObjectCache.ContainsKey(entry.Key))
                {
                    downloadObjectCache.Add(entry.Key, new ObjectCache());
                }
                foreach (ObjectItemViewModel item in entry.Value)
                {
                    // Read-only objects are deselected so they are never queued.
                    if (item.IsReadOnly)
                    {
                        item.IsSelected = false;
                    }
                    else if (item.IsSelected)
                    {
                        // Appends to the existing Objects list. Objects below 0x2000 start as
                        // blocked unless communication objects are allowed at this moment.
                        viewModel.Objects.Add(new ObjectItemStatusViewModel(SlaveNavigation[entry.Key - 1].Item.Title,
                                    SlaveNavigation[entry.Key - 1].Item.Number,
                                    item.Item, !viewModel.CanDownloadComOd && item.Item.Index < 0x2000 ? "禁止下载" : "待下载",
                                    item.EditValueString, item.ValueString));
                        downloadObjectCache[entry.Key].Add(item);
                    }
                }
            }
        }

        public bool CheckDownloadSelectedItems()
        {
            bool bHasSelected = false;
            bool bHasOffline = false;
            foreach (var entry in objectsDic)
            {
                foreach (ObjectItemViewModel item in entry.Value)
                {
                    // Only objects that are selected and writable count, and they must belong to
                    // an online slave. One offline owner makes the result false even if other
                    // slaves are fine.
                    if (!item.IsReadOnly && item.IsSelected)
                    {
                        if (!SlaveStatusManager.Default.IsSlaveOnline(entry.Key))
                        {
                            bHasOffline = true;
                        }
                        bHasSelected = true;
                    }
                }
            }
            if (bHasOffline)
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return false;
            }
            else if (!bHasSelected)
            {
                Operation.ShowInfomation("EtherCAT调试软件", "没有已勾选对象");
            }
            return bHasSelected;
        }

        public bool Download(ObjectDownloadViewModel downloadVM, OperationProgressViewModel progressVM, bool clearBuffer, bool canDownloadComOd = false)
        {
            // The total counts every cached object, including communication objects that are
            // skipped below, while the progress position only advances for objects actually
            // handled.
            double total = downloadObjectCache.Select(doc => doc.Value.Size).Sum();
            double pos = 0;
            string message;
            // A 4-byte scratch buffer that the read-back pass reuses for every object.
            byte[] buf = new byte[4];
            selectDeviceNumbers.Clear();
            downloadVM.Success = 0;
            downloadVM.Fail = 0;
            foreach (var element in downloadVM.Objects)
            {
                if (progressVM.TokenSource.IsCancellationRequested)
                {
                    progressVM.Close();
                    return false;
                }

                // Entries must come from GetDownloadObject with the cache unchanged since then;
                // otherwise the dictionary indexer throws.
                var oi = downloadObjectCache[element.Number][Operation.CreateIndex(element.Item.Index, element.Item.SubIndex)];
                int number = oi.Data.Number;

                SlaveIndex index = new SlaveIndex(oi.Item.Index, oi.Item.SubIndex);
                SlaveObject item = oi.Item;

                // Skipped communication objects keep the status GetDownloadObject gave them.
                if (!(canDownloadComOd || oi.Item.Index >= 0x2000))
                {
                    continue;
                }

                uint key = index.GetUintCode();
                byte[] oldBuff = oi.Data.DataDictionary[key];
                // When the edit field still holds the default marker, the current value string is
                // sent again.
                string valueString = oi.EditValueString == ObjectItemViewModel.DefaultEditValueString ? oi.ValueString : oi.EditValueString;
                // TryConvert writes into oldBuff, which is the live DataDictionary buffer, so the
                // stored data changes before the request goes out.
                if (TryConvert(oi, valueString, oldBuff, out message))
                {
                    SdoResponse response = Model.DownloadObjectEx(item, number, oldBuff);

                    System.Threading.Thread.Sleep(1);
                    if (response.Success)
                    {
                        // On both success and failure the status text comes from GetErrorMessage.
                        message = response.GetErrorMessage();
                        downloadVM.Success += 1;
                    }
                    else
                    {
                        message = response.GetErrorMessage();
                        downloadVM.Fail += 1;
                        // A failed write is cleared from IsModified, so the read-back pass skips
                        // it.
                        oi.IsModified = false;
                    }
                    //refresh viewmodel value
                    oi.RefreshValueString();
                    oi.IsSelected = false;

                    // The slave is recorded whether the write succeeded or failed, as long as a
                    // request was sent.
                    if (!selectDeviceNumbers.Contains(number))
                        selectDeviceNumbers.Add(number);
                }
                else
                {
                    // On a conversion error nothing is sent. The status shows the error message
                    // from TryConvert.
                    oi.IsModified = false;
                }

                pos = pos + 1;
                downloadVM.UpdateStatus(number, item.Index, item.SubIndex, message);

                progressVM.Progress = pos / total;
            }

            // Pauses before reading values back, then makes a second pass over the same list.
            Thread.Sleep(100);
            foreach (var element in downloadVM.Objects)
            {
                if (progressVM.TokenSource.IsCancellationRequested)
                {
                    progressVM.Close();
                    return false;
                }

                var oi = downloadObjectCache[element.Number][Operation.CreateIndex(element.Item.Index, element.Item.SubIndex)];
                int number = oi.Data.Number;

                SlaveIndex index = new SlaveIndex(oi.Item.Index, oi.Item.SubIndex);
                SlaveObject item = oi.Item;

                if (!(canDownloadComOd || oi.Item.Index >= 0x2000))
                {
                    continue;
                }

                // Only objects still marked IsModified are read back. IsModified is cleared
                // afterwards, so each one is checked once.
                if (oi.IsModified)
                {
                    uint key = index.GetUintCode();
                    byte[] newBuff = oi.Data.DataDictionary[key];
                    Model.UploadObjectEx(item, number, buf);
                    Thread.Sleep(1);
                    // On a mismatch the earlier status is replaced by a message showing the
                    // read-back value and the written value.
                    if (!Operation.Compare(newBuff, buf))
                    {
                        message = $"回读参数值({Model.GetValueString(item, buf, item.NumberStyle)})与下发参数值({Model.GetValueString(item, newBuff, item.NumberStyle)})不一致";
                        downloadVM.UpdateStatus(number, item.Index, item.SubIndex, message);
                    }
                    oi.IsModified = false;
                }
            }

            // ObjectDownloadViewModel passes false, so the cache survives for another attempt with
            // the same list.
            if (clearBuffer)
                downloadObjectCache.Clear();

            progressVM.Close();

            // True when at least one object was sent, whatever the SDO results were.
            return selectDeviceNumbers.Count() > 0;
        }

        /// <summary>
        /// 保存在线修改过的设备参数
        /// </summary>
        public void SaveSelectDevice()
        {
            if (selectDeviceNumbers.Count == 0)
                return;

            Operation.SaveParameterWithProgress(parent.DeviceManager.SelectDevices(selectDeviceNumbers));
        }

        /// <summary>
        /// Only argument, format and overflow errors become a message. Any other exception
        /// propagates to the caller.
        /// </summary>
        private bool TryConvert(ObjectItemViewModel oi, string str, byte[] buf, out string message)
        {
            bool ret = false;
            try
            {
                Model.SetValueString(oi.Item, str, buf);
                message = "";
                ret = true;
            }
            catch (ArgumentException ex)
            {
                message = String.Format("错误:{0}", ex.Message);
            }
            catch (FormatException ex)
            {
                message = String.Format("错误:{0}", ex.Message);
            }
            catch (OverflowException ex)
            {
                message = String.Format("错误:{0}", ex.Message);
            }
            return ret;
        }

        public void Save()
        {
            // Offers the pre-export upload only when no selected slave is offline. The export
            // below runs whether the user agrees or not.
            if (!ExistOfflineSelectedSlave() && Operation.ShowQuestion("EtherCAT调试软件", "导出前上传所有参数驱动器？\n注：通信对象不会导出"))
            {
                // Every slave in the tree is uploaded, whichever node is selected.
                var numbers = SlaveNavigation.Select(dev => dev.Item.Number).ToArray();
                OperationProgressViewModel progressVM = new OperationProgressViewModel();
                progressVM.Title = "上传参数";
                ObjectStatusViewModel statusVM = new ObjectStatusViewModel();
                statusVM.Title = "对象字典上传参数失败项";
                // Not awaited. Upload closes progressVM, and that ends the dialog shown next.
                Task.Run(() =>
                {
                    Upload(progressVM, statusVM, numbers);
                });

                Operation.OpeartionProgressDialog(progressVM);

                // Upload failures are shown only to admins.
                if (statusVM.Objects.Count > 0 && AppUser.Default.IsAdmin())
                {
                    Operation.ObjectStatusDialog(statusVM);
                }
            }

            // Built from dataMap as it is now: freshly uploaded if the user agreed, otherwise the
            // last known buffers.
            SlaveDocument document = new SlaveDocument(this.SlaveNavigation.Count, dataMap);
            Operation.Erease1010_1011(document.Data);
            Operation.Serialize(document);
        }
        public void Load()
        {
            SlaveDocument dataMapSource;
            string filename;

            // Blocks a second import while the previous download task is still running.
            if (downloadTask != null)
            {
                if (!downloadTask.IsCompleted)
                {
                    return;
                }
            }

            try
            {
                if (!Operation.OpenFileDialog(out filename))
                {
                    return;
                }

                dataMapSource = Operation.Deserialize(filename);

                if (dataMapSource == null)
                {
                    Operation.ShowWarning("Node Master Studio", "对象字典数据文件加载失败！");
                    return;
                }

                // When the file's network does not match the current slaves, Load returns without
                // a message of its own.
                if (!Operation.CompareNetwork(new SlaveDocument(SlaveNavigation.Count, dataMap), dataMapSource))
                {
                    return;
                }

                if (!Operation.ShowQuestion("EtherCAT调试软件", "确认将配方参数下载到所有驱动器?"))
                {
                    return;
                }

                Operation.Erease1010_1011(dataMapSource.Data);

                foreach (var entry in dataMapSource.Data.Keys)
                {
                    SlaveData data = dataMapSource.Data[entry];
                    // A slave number in the file that has no view models throws here. The outer
                    // catch shows that as an error.
                    var objects = objectsDic[entry];
                    for (int i = 0; i < objects.Count; i++)
                    {
                        var oi = objects[i];
                        uint key = Operation.CreateIndex(oi.Item.Index, oi.Item.SubIndex);
                        if (data.DataDictionary.ContainsKey(key))
                        {
                            oi.EditValueString = Model.GetValueString(oi.Item, data.DataDictionary[key], NumberStyles.Number);
                            // Copies only as many bytes as both buffers hold. For example, with a
                            // 2-byte file value and a 4-byte live buffer, only the first 2 bytes
                            // are overwritten.
                            Array.Copy(data.DataDictionary[key], dataMap[entry].DataDictionary[key], Math.Min(data.DataDictionary[key].Length, dataMap[entry].DataDictionary[key].Length));
                        }
                    }
                }

                OperationProgressViewModel progressVM = new OperationProgressViewModel();
                progressVM.Title = "导入参数";
                ObjectStatusViewModel osVM = new ObjectStatusViewModel();
                osVM.Title = "对象字典导入参数失败项";
                downloadTask = Task.Run(() =>
                {
                    // Sends the file's own buffers, not dataMap, through the private per-slave
                    // download.
                    Download(dataMapSource.Data, progressVM, osVM);
                });
                Operation.OpeartionProgressDialog(progressVM);
                // Waits at most one more second for the task before refreshing every view model
                // from the buffers.
                downloadTask.Wait(1000);
                foreach (List<ObjectItemViewModel> ois in objectsDic.Values)
                {
                    foreach (ObjectItemViewModel oi in ois)
                    {
                        oi.RefreshValueString();
                    }
                }

                if (osVM.Objects.Count > 0)
                {
                    Operation.ObjectStatusDialog(osVM);
                }

                // Saving covers exactly the slaves present in the file.
                if (Operation.ShowQuestion("EtherCAT调试软件", "是否保存已下发参数？"))
                    Operation.SaveParameterWithProgress(parent.DeviceManager.SelectDevices(dataMapSource.Data.Keys));
            }
            catch (Exception e)
            {
                Operation.ShowError("EtherCAT调试软件", e.Message);
            }
        }

        private void DownloadDeviceData(SlaveData data, OperationProgressViewModel progressVM, ObjectStatusViewModel objectStatusVM)
        {
            int number = data.Number;
            string stationID = SlaveNavigation[number - 1].Item.Title;
            int total = 0;
            int index = 0;
            byte[] readBuff = new byte[4];

            List<Tuple<SlaveObject, byte[]>> downloadObjects = new List<Tuple<SlaveObject, byte[]>>();
            SlaveInformation info = SlaveInformationManager.Default.GetInfo(data.ProductCode, data.Version);
            // Keeps writable objects and excludes communication objects unless the user is admin.
            // The query is deferred and runs twice, for Count and for the loop. The information
            // must contain every buffer key, or the indexer throws.
            var objects = from o in data.DataDictionary
                          where (!info.ObjectDictionary[o.Key].IsReadOnly && (!info.ObjectDictionary[o.Key].IsCom() || AppUser.Default.IsAdmin()))
                          select Tuple.Create<SlaveObject, byte[]>(info.ObjectDictionary[o.Key], o.Value);

            index = 0;
            total = objects.Count();
            progressVM.Detail = stationID;
            foreach (var item in objects)
            {
                if (progressVM.TokenSource.IsCancellationRequested)
                    return;

                SlaveObject sobject = item.Item1;
                SdoResponse response = Model.DownloadObjectEx(sobject, number, item.Item2);
                Thread.Sleep(1);
                // Writing fills the first half of the bar and reading back fills the second. With
                // 100 objects, the 50th write shows 0.245.
                progressVM.Progress = ((double)(index++) / total) * 0.5;
                if (!response.Success)
                {
                    var oi = new ObjectItemStatusViewModel(stationID, number, sobject, response.GetErrorMessage());
                    objectStatusVM.Objects.Add(oi);
                }
                else
                {
                    // Only objects that were written successfully are read back.
                    downloadObjects.Add(item);
                }
            }

            Thread.Sleep(100);

            index = 0;
            total = downloadObjects.Count;
            foreach (var item in downloadObjects)
            {
                if (progressVM.TokenSource.IsCancellationRequested)
                    return;

                SlaveObject sobject = item.Item1;
                SdoResponse response = Model.UploadObjectEx(sobject, number, readBuff);
                Thread.Sleep(1);

                progressVM.Progress = ((double)(index++) / total) * 0.5 + 0.5;
                if (!response.Success)
                {
                    var oi = new ObjectItemStatusViewModel(stationID, number, sobject, response.GetErrorMessage());
                    objectStatusVM.Objects.Add(oi);
                }
                else
                {
                    // A successful read that differs from the written bytes is listed with both
                    // values.
                    if (!Operation.Compare(item.Item2, readBuff))
                    {
                        string message = $"回读参数值({Model.GetValueString(sobject, readBuff, sobject.NumberStyle)})与下发参数值({Model.GetValueString(sobject, item.Item2, sobject.NumberStyle)})不一致";
                        var oi = new ObjectItemStatusViewModel(stationID, number, sobject, message);
                        objectStatusVM.Objects.Add(oi);
                    }
                }
            }
        }

        /// <summary>
        /// The parameter hides the dataMap field, so this overload only touches the dictionary it
        /// is given.
        /// </summary>
        private void Download(Dictionary<int, SlaveData> dataMap, OperationProgressViewModel progressVM, ObjectStatusViewModel objectStatusVM)
        {
            foreach (SlaveData data in dataMap.Values)
            {
                if (progressVM.TokenSource.IsCancellationRequested)
                    return;

                DownloadDeviceData(data, progressVM, objectStatusVM);

                // After each slave the bar is set 0.001 below CloseThreshold. Only the Close after
                // the loop ends the operation.
                progressVM.Progress = OperationProgressViewModel.CloseThreshold - 0.001;
                Thread.Sleep(200);
            }
            progressVM.Close();
        }

        public bool CheckBeforeSaveToDriver()
        {
            List<string> selectedNames = new List<string>();
            // A selected slave is named once if any of its objects is still selected. Download
            // deselects every object it sends.
            foreach (var slave in SlaveNavigation)
            {
                if (slave.Item.IsSelected && objectsDic.ContainsKey(slave.Item.Number))
                {
                    foreach (var obj in objectsDic[slave.Item.Number])
                    {
                        if (obj.IsSelected)
                        {
                            selectedNames.Add(slave.Item.Title);
                            break;
                        }
                    }
                }
            }

            // Names are joined with "、". The user's answer decides, and with nothing pending the
            // result is true.
            if (selectedNames.Count > 0)
                return Operation.ShowQuestion("告警", string.Join("、", selectedNames) + "有参数未下发，是否保存？");

            return true;
        }

        public void RestoreDriverAsync(ReadOnlyCollection<EtherCATDevice> devices)
        {
            // Stored in the field because RestoreDriver runs on another thread and updates this
            // same view model.
            progressVM = new OperationProgressViewModel("恢复出厂");
            Task.Run(() => RestoreDriver(devices));

            Operation.OpeartionProgressDialog(progressVM);
        }

        private void RestoreDriver(ReadOnlyCollection<EtherCATDevice> devices)
        {
            progressVM.Detail = "恢复中...";
            // On a failed restore the upload is skipped. The failure dialog comes separately
            // through _restoreProgress.
            if (!RestoreParameter(devices, progressVM, _restoreProgress))
            {
                progressVM.Close();
                return;
            }

            progressVM.Title = "上传参数";
            List<UploadStatus> uploadStatusItems = new List<UploadStatus>();
            CancellationToken cancellationToken = progressVM.TokenSource.Token;
            for (int i = 0; i < devices.Count; i++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    progressVM.Close();
                    return;
                }

                int number = devices[i].Number;
                // Drives without data were not restored either, as in RestoreParameter.
                if (!dataMap.ContainsKey(number))
                {
                    continue;
                }
                // The same progress bar is reused. UploadParameter restarts it at 0 for each
                // device.
                progressVM.Detail = SlaveNavigation[number - 1].Item.Title;

                SlaveData data = dataMap[number];
                UploadParameter(data, uploadStatusItems, cancellationToken, progressVM);
            }

            Thread.Sleep(300);
            progressVM.Close();

            // view update
            ((IProgress<int>)_refreshNotify).Report(_selectedSlaveNumber);

            var error = from s in uploadStatusItems
                        where !s.Response.Success
                        select s;

            ObjectStatusViewModel objectStatusVM = new ObjectStatusViewModel("对象字典上传参数失败项");
            foreach (var s in error)
            {
                objectStatusVM.Objects.Add(new ObjectItemStatusViewModel(SlaveNavigation[s.Number - 1].Item.Title, SlaveNavigation[s.Number - 1].Item.Number, s.Object, s.Response.GetErrorMessage()));
            }

            // The failure dialog is also raised through Progress so that it opens on the UI
            // context.
            if (objectStatusVM.Objects.Count > 0)
            {
                ((IProgress<ObjectStatusViewModel>)_uploadProgress).Report(objectStatusVM);
            }
        }

        public bool RestoreParameter(ReadOnlyCollection<EtherCATDevice> devices, OperationProgressViewModel vm, IProgress<RestoreResult> progress)
        {
            bool ret = true;
            RestoreResult result = new RestoreResult();

            // Only devices with data are restored. A failing device does not stop the others.
            foreach (var device in devices)
            {
                int number = device.Number;
                if (dataMap.ContainsKey(number))
                {
                    if (!device.RestoreParameter())
                    {
                        result.FailedDevices.Add(number);
                        ret = false;
                    }
                }
            }
            // Waits four seconds after restoring, advancing progress by 0.25 each second.
            int max = 4;
            for (int i = 0; i < max; i++)
            {
                Thread.Sleep(1000);
                vm.Progress = (i + 1.0) / max;
            }

            // Reported even when nothing failed. The handler only shows a message when
            // FailedDevices is not empty.
            progress.Report(result);
            return ret;
        }

        public override void UpdateSlaveObjects(int slaveNumber, SlaveVersion version)
        {
            // An unknown slave leaves the object list empty.
            if (!dataMap.ContainsKey(slaveNumber))
            {
                ObjectItems.Clear();
                return;
            }

            uint pid = dataMap[slaveNumber].ProductCode;
            InitializeObjectItems(slaveNumber, pid, version);
        }

        public override void UpdateSlaveObjects(int slaveNumber, int filterIndex, int filterCount, int filterSubIndex, int filterSubCount)
        {
            if (!dataMap.ContainsKey(slaveNumber))
            {
                ObjectItems.Clear();
                return;
            }

            // Stored only for known slaves, so a later login rebuilds the last valid view.
            _selectedSlaveNumber = slaveNumber;
            _filterindex = filterIndex;
            _filtercount = filterCount;
            _filtersubindex = filterSubIndex;
            _filtersubcount = filterSubCount;

            // update objects info dictionary
            uint pid = dataMap[slaveNumber].ProductCode;
            SlaveVersion version = dataMap[slaveNumber].Version;
            if (objectsDic.ContainsKey(slaveNumber))
            {
                ObjectItems.Clear();
                foreach (ObjectItemViewModel item in objectsDic[slaveNumber])
                {
                    if (Filter(item, filterIndex, filterCount, filterSubIndex, filterSubCount))
                    {
                        if (item.Item.Visible)
                            ObjectItems.Add(item);
                        else if (AppUser.Default.IsAdmin())
                            ObjectItems.Add(item);
                    }
                }
            }
            else
            {
                List<ObjectItemViewModel> objects = new List<ObjectItemViewModel>();
                if (SlaveInformationManager.Default.GetInfo(pid, version) != null)
                {
                    foreach (var item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary)
                    {
                        ObjectItemViewModel oi = new ObjectItemViewModel(item.Value, dataMap[slaveNumber], true);
                        objects.Add(oi);
                    }
                }
                objectsDic.Add(slaveNumber, objects);
                ObjectItems.Clear();
                foreach (ObjectItemViewModel item in objectsDic[slaveNumber])
                {
                    if (Filter(item, filterIndex, filterCount, filterSubIndex, filterSubCount))
                    {
                        if (item.Item.Visible)
                            ObjectItems.Add(item);
                        else if (AppUser.Default.IsAdmin())
                            ObjectItems.Add(item);
                    }
                }
            }

        }

        private bool Filter(ObjectItemViewModel vm, int filterIndex, int filterCount, int filterSubIndex, int filterSubCount)
        {
            // A count of 0 disables the filter. For example, index 0x6000 with count 0x100 keeps
            // 0x6000 to 0x60FF. A subindex count of 0 ignores the subindex, and otherwise subindex
            // 1 with count 3 keeps 1 to 3.
            if (filterCount == 0)
                return true;
            if (filterSubCount == 0)
                return vm.Item.Index >= filterIndex && vm.Item.Index <= filterIndex + filterCount - 1;
            else
                return vm.Item.Index >= filterIndex && vm.Item.Index <= filterIndex + filterCount - 1 &&
                    vm.Item.SubIndex >= filterSubIndex && vm.Item.SubIndex <= filterSubIndex + filterSubCount - 1;
        }

        public void RefreshObject(int slaveNumber)
        {
            if (objectsDic.ContainsKey(slaveNumber))
            {
                foreach (ObjectItemViewModel item in objectsDic[slaveNumber])
                {
                    item.RefreshValueString();
                }
            }
        }

        public override void Reset()
        {
            // dataMap is cleared in place, so CopyVM and CompareVM see it empty too. Each cache is
            // emptied before the dictionary that holds them.
            CopyVM.Reset();

            selectDeviceNumbers.Clear();
            dataMap.Clear();

            foreach (ObjectCache cache in downloadObjectCache.Values)
            {
                cache.Clear();
            }

            downloadObjectCache.Clear();

            base.Reset();
        }

        private void OnProgressChanged(object sender, RestoreResult e)
        {
            if (e.FailedDevices.Count > 0)
            {
                // Names come from product codes in dataMap. RestoreParameter only restores slaves
                // found there, so every failed number has an entry.
                string message = string.Format("{0}恢复出厂设置失败!", string.Join(",", e.FailedDevices.Select(s=> SlaveInformationManager.Default.GetName(dataMap[s].ProductCode))));
                Operation.ShowError("EtherCAT调试软件", message);
                return;
            }
        }

        private void OnShowUpdateStatus(object sender, ObjectStatusViewModel e)
        {
            Operation.ObjectStatusDialog(e);
        }

        private void OnRefreshNotify(object sender, int e)
        {
            // Numbers without view models, including -1, are ignored.
            if (objectsDic.ContainsKey(e))
            {
                foreach (ObjectItemViewModel item in objectsDic[e])
                {
                    item.RefreshValueString();
                }
            }
        }

        private void OnUserLoged(object sender, EventArgs e)
        {
            // If no slave has been shown yet, the number is -1, dataMap has no such key, and the
            // object list is simply cleared.
            UpdateSlaveObjects(_selectedSlaveNumber, _filterindex, _filtercount, _filtersubindex, _filtersubcount);
        }

        /// <summary>
        /// Maps the key built by Operation.CreateIndex from index and subindex to its view model.
        /// </summary>
        private class ObjectCache
        {
            private Dictionary<uint, ObjectItemViewModel> cache;
            public ObjectCache()
            {
                cache = new Dictionary<uint, ObjectItemViewModel>();
            }

            public ObjectItemViewModel this[uint key]
            {
                get { return cache[key]; }
            }

            public void Add(ObjectItemViewModel vm)
            {
                uint key = Operation.CreateIndex(vm.Item.Index, vm.Item.SubIndex);
                // For duplicate keys the first view model is kept and later ones are ignored. The
                // indexer throws for a key that was never added.
                if (!cache.ContainsKey(key))
                {
                    cache.Add(key, vm);
                }
            }

            public int Size
            {
                get { return cache.Count; }
            }

            public void Clear()
            {
                cache.Clear();
            }
        }
    }

    /// <summary>
    /// 上传结果
    /// </summary>
    public class UploadStatus
    {
        /// <summary>
        /// 初始化 <see cref="UploadStatus" /> 类的新实例
        /// </summary>
        public UploadStatus()
        {
        }

        /// <summary>
        /// 初始化 <see cref="UploadStatus" /> 类的新实例
        /// </summary>
        /// <param name="number">The number.</param>
        /// <param name="object">The object.</param>
        /// <param name="response">The response.</param>
        public UploadStatus(int number, Models.SlaveObject @object, SdoResponse response)
        {
            Number = number;
            Object = @object;
            Response = response;
        }

        /// <summary>
        /// 从站编号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 从站对象
        /// </summary>
        public SlaveObject Object { get; set; }

        /// <summary>
        /// SdoResponse
        /// </summary>
        public SdoResponse Response { get; set; }
    }

    /// <summary>
    /// 记录不能恢复的设备集合
    /// </summary>
    public class RestoreResult
    {
        /// <summary>
        /// 初始化 <see cref="RestoreResult" /> 类的新实例
        /// </summary>
        public RestoreResult()
        {
            FailedDevices = new List<int>();
        }

        /// <summary>
        /// 获取或设置 FailedDevices.
        /// </summary>
        public List<int> FailedDevices { get; set; }
    }
}
