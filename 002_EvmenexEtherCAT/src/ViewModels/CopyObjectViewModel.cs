/*
 * Copies writable parameters from one slave's stored data to other slaves of the same product.
 * InitializeVM lists every slave in the data map as a possible source and selects the first one,
 * and each source change rebuilds the targets from the other slaves sharing its PID. Copy
 * downloads each matching object to each selected target and reads it back to check it. Mismatches
 * and SDO failures are recorded in the status view while a progress view is updated and then
 * closed. UploadSource and SaveSelectDevice delegate to the parent's object dictionary view and to
 * the parameter save for the selected targets.
 */
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace Evmenex.EtherCAT.ViewModels
{
    public class CopyObjectViewModel : INotifyPropertyChanged
    {
        private readonly NetworkingObjectsViewModel parent;
        private ObservableCollection<SlaveViewModel> sourceSlavesVM;
        private SlaveViewModel selectedSource;
        private ObservableCollection<SelectableItemViewModel<SlaveViewModel>> targetSlavesVM;

        /// <summary>
        /// Keyed by slave number. Each entry holds a product code, a version and raw values keyed
        /// by the combined index from Operation.CreateIndex.
        /// </summary>
        private Dictionary<Int32, Models.SlaveData> dataMap;

        public CopyObjectViewModel(NetworkingObjectsViewModel parent, Dictionary<Int32, Models.SlaveData> dataMap)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }
            if (dataMap == null)
            {
                throw new ArgumentNullException(nameof(dataMap));
            }
            SourceSlavesVM = new ObservableCollection<SlaveViewModel>();
            TargetSlavesVM = new ObservableCollection<SelectableItemViewModel<SlaveViewModel>>();
            this.parent = parent;
            this.dataMap = dataMap;
        }

        #region properties

        public ObservableCollection<SlaveViewModel> SourceSlavesVM
        {
            get { return sourceSlavesVM; }
            set
            {
                if (Object.Equals(SourceSlavesVM, value))
                    return;
                sourceSlavesVM = value;
            }
        }

        public SlaveViewModel SelectedSource
        {
            get { return selectedSource; }
            set
            {
                if (Object.Equals(selectedSource, value))
                    return;
                selectedSource = value;
                // Every source change rebuilds the targets, so only slaves with the same PID can
                // receive a copy.
                OnSourceChanged();
            }
        }

        public ObservableCollection<SelectableItemViewModel<SlaveViewModel>> TargetSlavesVM
        {
            get { return targetSlavesVM; }
            set
            {
                if (Object.Equals(TargetSlavesVM, value))
                    return;
                targetSlavesVM = value;
            }
        }
        #endregion

        #region func
        /// <summary>
        /// Rebuilds the sources from the data map, taking name, product code and version from the
        /// slave information. Selecting the first source then fills the targets; with an empty map
        /// both lists stay empty.
        /// </summary>
        public void InitializeVM()
        {
            SourceSlavesVM.Clear();
            foreach (var item in dataMap)
            {
                var info = SlaveInformationManager.Default.GetInfo(item.Value.ProductCode, item.Value.Version);
                SourceSlavesVM.Add(new SlaveViewModel(item.Key, info.Name, info.ProductCode, info.Version, false));
            }
            TargetSlavesVM.Clear();
            if (SourceSlavesVM.Count > 0)
                SelectedSource = SourceSlavesVM[0];
        }

        /// <summary>
        /// Runs on the caller's thread and posts status rows with BegingInvoke. Progress restarts
        /// at zero for each target and counts every object in the target's dictionary against the
        /// number of source entries. Example: 20 objects and 20 source entries gives a Progress of
        /// 0.5 after the tenth object.
        /// </summary>
        public void Copy(OperationProgressViewModel progressVM, ObjectStatusViewModel objectStatusVM)
        {
            if (SelectedSource == null) return;
            if (TargetSlavesVM.Count == 0) return;

            // One buffer receives every read-back value and is reused across objects and slaves.
            Byte[] dataBuffer = new Byte[4];

            var targetDevices = TargetSlavesVM.Where(t => t.IsSelected).Select(t => t.VM);
            // The selected source's number must be a key in dataMap; InitializeVM creates sources
            // only from its keys.
            var srcData = dataMap[SelectedSource.Number];
            var entryCount = (Double)srcData.DataDictionary.Count;
            Double trueCount = 0;

            foreach (var slave in targetDevices)
            {

                // Cancellation is checked before each slave and each object. It closes the
                // progress dialog and leaves values already written in place.
                if (progressVM.TokenSource.IsCancellationRequested)
                {
                    progressVM.Close();
                    return;
                }
                //detail 子项名称 
                progressVM.Detail = $"序号{slave.Number} {slave.Name}";
                var si = SlaveInformationManager.Default.GetInfo(slave.PID, slave.Version);
                trueCount = 0;

                foreach (var so in si.ObjectDictionary.Values)
                {
                    if (progressVM.TokenSource.IsCancellationRequested)
                    {
                        progressVM.Close();
                        return;
                    }
                    if (!so.IsReadOnly)
                    {
                        UInt32 index = Operation.CreateIndex(so.Index, so.SubIndex);
                        // Only objects at index 0x2000 or above that have a stored source value
                        // are written.
                        if (srcData.DataDictionary.ContainsKey(index) && so.Index >= 0x2000 && !so.IsReadOnly)
                        {
                            SdoResponse resoponse = Model.DownloadObjectEx(so, slave.Number, srcData.DataDictionary[index]);

                            // After a successful download the value is read back. On a mismatch it
                            // is re-read up to five more times, 20 ms apart, so a value that
                            // matches within about 100 ms is not reported.
                            if (resoponse.Success)
                            {
                                Model.UploadObjectEx(so, slave.Number, dataBuffer);
                                if (!Operation.Compare(srcData.DataDictionary[index], dataBuffer))
                                {
                                    var backValueObtained = false;
                                    for (int i = 0; i < 5; i++)
                                    {
                                       
                                        Thread.Sleep(20);
                                        Model.UploadObjectEx(so, slave.Number, dataBuffer);
                                        if (Operation.Compare(srcData.DataDictionary[index], dataBuffer))
                                        {
                                            backValueObtained = true;
                                            break;
                                        }
                                    }
                                    
                                    if (!backValueObtained)
                                    {
                                        var message = $"回读参数值({Model.GetValueString(so, dataBuffer, so.NumberStyle)})与下发参数值({Model.GetValueString(so, srcData.DataDictionary[index], so.NumberStyle)})不一致";
                                        ViewDispatcher.BegingInvoke(() => objectStatusVM.Objects.Add(new ObjectItemStatusViewModel(slave.Name, slave.Number, so, message)));
                                    }
                                }
                            }
                            else
                            {
                                // A failed download records the SDO error text and skips the
                                // read-back.
                                ViewDispatcher.BegingInvoke(() => { objectStatusVM.Objects.Add(new ObjectItemStatusViewModel(slave.Name, slave.Number, so, resoponse.GetErrorMessage())); });
                            }
                        }
                    }
                    trueCount++;
                    progressVM.Progress = trueCount / entryCount;
                }
            }
            // 自动关闭
            progressVM.Close();
        }

        /// <summary>
        /// Collects the selected target numbers and, if the user agrees, saves parameters for those
        /// devices through the parent's device manager.
        /// </summary>
        public void SaveSelectDevice()
        {
            var selectStation = TargetSlavesVM.Where(t => t.IsSelected).Select(t => t.VM.Number);
            if (Operation.ShowQuestion("EtherCAT调试软件", "是否保存已下发参数？"))
            {
                Operation.SaveParameterWithProgress(parent.DeviceManager.SelectDevices(selectStation));
            }
        }

        /// <summary>
        /// Uploads only the selected source slave through the object dictionary view, using the
        /// same progress and status views as Copy.
        /// </summary>
        public void UploadSource(OperationProgressViewModel progressVM, ObjectStatusViewModel objectStatusVM)
        {

            if (SelectedSource == null)
                return;
            parent.ObjectDictionaryVM.Upload(progressVM, objectStatusVM, new[] { SelectedSource.Number });
        }

        /// <summary>
        /// Targets are all other sources with the same PID, each starting unselected.
        /// </summary>
        public void OnSourceChanged()
        {
            TargetSlavesVM.Clear();
            foreach (var item in SourceSlavesVM)
            {
                if (item != SelectedSource && item.PID == SelectedSource.PID)
                {
                    TargetSlavesVM.Add(new SelectableItemViewModel<SlaveViewModel>(item, false));
                }
            }
        }
        public void Reset()
        {
            SourceSlavesVM.Clear();
            TargetSlavesVM.Clear();
        }
        #endregion

        #region notify
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
