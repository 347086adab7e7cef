/*
 * Compares the object-dictionary values of connected slaves in three ways. One slave can be
 * compared with another (into ObjectItems0), with the defaults in its own object description (into
 * ObjectItems1), or every slave can be compared with a parameter file picked through Open (into
 * ObjectItems2). All three read the slave-number-to-SlaveData map given to the constructor, and
 * they get object metadata by product code and version from SlaveInformationManager. InitializeVM
 * clears the results and selections and rebuilds Slaves from that map. Upload pushes a slave's
 * stored values object by object while reporting progress and failures, then asks the parent to
 * refresh that slave.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using System.Runtime.CompilerServices;

namespace Evmenex.EtherCAT.ViewModels {
    /// <summary>
    /// One row of a comparison result. Value0 is the slave's value and Value1 is the other side's
    /// value (another slave, the default, or the file). Number is the row's zero-based position in
    /// its list, and SlaveName is filled only by the file comparison.
    /// </summary>
    public class ObjectItemCompareViewModel {
        public int Number {
            get;
            set;
        }
        public string SlaveName {
            get;
            set;
        }
        public ushort Index {
            get;
            set;
        }
        public byte SubIndex {
            get;
            set;
        }
        public string Name {
            get;
            set;
        }
        public string Value0 {
            get;
            set;
        }
        public string Value1 {
            get;
            set;
        }
        public string Access {
            get;
            set;
        }
    }

    /// <summary>
    /// 对象字典比较.
    /// </summary>
    public class CompareObjectViewModel : INotifyPropertyChanged {
        /// <summary>
        /// 初始化从站对象字典比较集合.
        /// </summary>
        public CompareObjectViewModel(OnlineObjectDictionaryViewModel parent, Dictionary<int, SlaveData> dataMap) {
            // Both arguments are required. The map is stored as a reference, so later changes the
            // caller makes to it are seen by InitializeVM, the Compare overloads and Upload.
            if (parent == null) {
                throw new ArgumentNullException(nameof(parent));
            }
            if (dataMap == null) {
                throw new ArgumentNullException(nameof(dataMap));
            }
            ObjectItems0 = new ObservableCollection<ObjectItemCompareViewModel>();
            ObjectItems1 = new ObservableCollection<ObjectItemCompareViewModel>();
            ObjectItems2 = new ObservableCollection<ObjectItemCompareViewModel>();
            Slaves = new ObservableCollection<SlaveViewModel>();
            this.parent = parent;
            this.dataMap0 = dataMap;
        }
        private ObservableCollection<ObjectItemCompareViewModel> objectItems0;
        private ObservableCollection<ObjectItemCompareViewModel> objectItems1;
        private ObservableCollection<ObjectItemCompareViewModel> objectItems2;
        private ObservableCollection<SlaveViewModel> slaves;
        private SlaveViewModel slave0;
        private SlaveViewModel slave1;
        private SlaveViewModel slave2;
        private string filePath;
        private readonly OnlineObjectDictionaryViewModel parent;
        /// <summary>
        /// Keyed by slave number, the same number carried by SlaveViewModel.Number and used to
        /// index document.Data in the file comparison.
        /// </summary>
        private readonly Dictionary<int, SlaveData> dataMap0;
        /// <summary>
        /// 两个从站对象字典的比较结果.
        /// </summary>
        public ObservableCollection<ObjectItemCompareViewModel> ObjectItems0 {
            get { return objectItems0; }
            set {
                // Notification is raised only when the reference changes; assigning the same
                // collection again is silent.
                if (Equals(objectItems0, value)) {
                    return;
                }
                objectItems0 = value;
                this.RaisePropertyChanged(nameof(ObjectItems0));
            }
        }
        /// <summary>
        /// 从站对象字典与默认值的比较结果.
        /// </summary>
        public ObservableCollection<ObjectItemCompareViewModel> ObjectItems1 {
            get { return objectItems1; }
            set {
                if (Equals(objectItems1, value)) {
                    return;
                }
                objectItems1 = value;
                this.RaisePropertyChanged(nameof(ObjectItems1));
            }
        }
        /// <summary>
        /// 从站对象字典与文件的比较结果.
        /// </summary>
        public ObservableCollection<ObjectItemCompareViewModel> ObjectItems2 {
            get { return objectItems2; }
            set {
                if (Equals(objectItems2, value)) {
                    return;
                }
                objectItems2 = value;
                this.RaisePropertyChanged(nameof(ObjectItems2));
            }
        }
        /// <summary>
        /// 从站列表.
        /// </summary>
        public ObservableCollection<SlaveViewModel> Slaves {
            get { return slaves; }
            set {
                if (Equals(slaves, value)) {
                    return;
                }
                slaves = value;
                this.RaisePropertyChanged(nameof(Slaves));
            }
        }
        /// <summary>
        /// 已选中用于比较的从站0.
        /// </summary>
        public SlaveViewModel Slave0 {
            get { return slave0; }
            set {
                if (Equals(slave0, value)) {
                    return;
                }
                slave0 = value;
                this.RaisePropertyChanged(nameof(Slave0));
            }
        }
        /// <summary>
        /// 已选中用于比较的从站1.
        /// </summary>
        public SlaveViewModel Slave1 {
            get { return slave1; }
            set {
                if (Equals(slave1, value)) {
                    return;
                }
                slave1 = value;
                this.RaisePropertyChanged(nameof(Slave1));
            }
        }
        /// <summary>
        /// 已选中用于比较的从站2.
        /// </summary>
        public SlaveViewModel Slave2 {
            get { return slave2; }
            set {
                if (Equals(slave2, value)) {
                    return;
                }
                slave2 = value;
                this.RaisePropertyChanged(nameof(Slave2));
            }
        }
        /// <summary>
        /// 文件路径.
        /// </summary>
        public string FilePath {
            get { return filePath; }
            set {
                // string.Equals treats null and empty as different, so the first InitializeVM call
                // on a null path still raises a change when it sets the path to empty.
                if (string.Equals(filePath, value)) {
                    return;
                }
                filePath = value;
                this.RaisePropertyChanged(nameof(FilePath));
            }
        }
        /// <summary>
        /// 初始化ViewModel.
        /// </summary>
        public void InitializeVM() {
            ObjectItems0.Clear();
            ObjectItems1.Clear();
            ObjectItems2.Clear();
            Slave0 = null;
            Slave1 = null;
            Slave2 = null;
            FilePath = string.Empty;
            Slaves.Clear();
            // Slaves follows the enumeration order of the map. Name, product code and version are
            // taken from the looked-up SlaveInformation, not from SlaveData.
            foreach (var dataItem in dataMap0) {
                SlaveInformation info = SlaveInformationManager.Default.GetInfo(dataItem.Value.ProductCode, dataItem.Value.Version);
                Slaves.Add(new SlaveViewModel(dataItem.Key, info.Name, info.ProductCode, info.Version, false));
            }
        }
        /// <summary>
        /// Lists objects present in both slaves whose raw values differ. Keys found only in s1 are
        /// ignored. Each side is formatted with its own slave's object description.
        /// </summary>
        public void Compare(SlaveViewModel s0, SlaveViewModel s1) {
            if (s0 == null) {
                throw new ArgumentNullException(nameof(s0));
            }
            if (s1 == null) {
                throw new ArgumentNullException(nameof(s1));
            }
            // Picking the same slave twice shows a warning and returns before the clear below, so
            // the previous result stays on screen.
            if (s0.Number == s1.Number) {
                Operation.ShowWarning("EtherCAT调试软件", "请选择不同的从站进行比较");
                return;
            }
            ObjectItems0.Clear();
            int number = 0;
            // The dictionary indexer throws if either slave number is not in the map.
            SlaveData slaveData0 = dataMap0[s0.Number];
            SlaveData slaveData1 = dataMap0[s1.Number];
            foreach (uint key0 in slaveData0.DataDictionary.Keys) {
                if (slaveData1.DataDictionary.ContainsKey(key0)) {
                    SlaveObject object0 = SlaveInformationManager.Default.GetInfo(s0.PID, s0.Version).ObjectDictionary[key0];
                    SlaveObject object1 = SlaveInformationManager.Default.GetInfo(s1.PID, s1.Version).ObjectDictionary[key0];
                    // Objects flagged by IsCom or Is402 are listed only for admin users; any other
                    // object is listed when Operation.CompareValue reports the two byte values as
                    // different. For example, a non-admin never sees a differing COM object.
                    if (((!object0.IsCom() && !object0.Is402()) || AppUser.Default.IsAdmin()) &&
                        !Operation.CompareValue(slaveData0.DataDictionary[key0], slaveData1.DataDictionary[key0])) {
                        // number advances only when a row is added, so rows are numbered 0, 1, 2
                        // with no gaps; Access comes from s0's description.
                        ObjectItems0.Add(new ObjectItemCompareViewModel() {
                            Number = number++,
                            Index = object0.Index,
                            SubIndex = object0.SubIndex,
                            Name = object0.Name,
                            Value0 = Model.GetValueString(object0, slaveData0.DataDictionary[key0], object0.NumberStyle),
                            Value1 = Model.GetValueString(object1, slaveData1.DataDictionary[key0], object1.NumberStyle),
                            Access = object0.Access
                        });
                    }
                }
            }
        }
        /// <summary>
        /// Compares every stored value of one slave with the Default text of the matching object in
        /// its description. Unlike the two-slave comparison, no key is filtered out first.
        /// </summary>
        public void Compare(SlaveViewModel s0) {
            if (s0 == null) {
                throw new ArgumentNullException(nameof(s0));
            }
            ObjectItems1.Clear();
            int number = 0;
            SlaveData slaveData0 = dataMap0[s0.Number];
            foreach (uint key0 in slaveData0.DataDictionary.Keys) {
                SlaveObject object1 = SlaveInformationManager.Default.GetInfo(s0.PID, s0.Version).ObjectDictionary[key0];
                // Radix is 16 when the object's NumberStyle is HexNumber and 10 for any other
                // style. It is passed to Model.CompareValueString together with the default text
                // and the raw bytes.
                int radix = object1.NumberStyle == System.Globalization.NumberStyles.HexNumber ? 16 : 10;
                if (((!object1.IsCom() && !object1.Is402()) || AppUser.Default.IsAdmin()) &&
                    !Model.CompareValueString(object1, object1.Default, slaveData0.DataDictionary[key0], radix)) {
                    // Value1 is the default text exactly as stored, while Value0 is formatted from
                    // the bytes.
                    ObjectItems1.Add(new ObjectItemCompareViewModel() {
                        Number = number++,
                        Index = object1.Index,
                        SubIndex = object1.SubIndex,
                        Name = object1.Name,
                        Value0 = Model.GetValueString(object1, slaveData0.DataDictionary[key0], object1.NumberStyle),
                        Value1 = object1.Default,
                        Access = object1.Access
                    });
                }
            }
        }
        /// <summary>
        /// Compares every live slave with the parameter file at FilePath. If the file cannot be
        /// deserialized, or Operation.CompareNetwork rejects the pairing, the method returns before
        /// clearing, so old results remain.
        /// </summary>
        public void Compare() {
            SlaveDocument document = Operation.Deserialize(FilePath);
            if (document == null) {
                return;
            }
            // The live side is wrapped in a SlaveDocument built from the parent's navigation count
            // and the current data map, so both sides go to CompareNetwork as documents.
            if (!Operation.CompareNetwork(new SlaveDocument(parent.SlaveNavigation.Count, dataMap0), document)) {
                return;
            }
            ObjectItems2.Clear();
            int number = 0;
            // number is not reset per slave, so rows from all slaves share one running count.
            foreach (int key in dataMap0.Keys) {
                SlaveData sData0 = dataMap0[key];
                SlaveData sData1 = document.Data[key];
                foreach (uint key0 in sData0.DataDictionary.Keys) {
                    if (sData1.DataDictionary.ContainsKey(key0)) {
                        SlaveInformation sInfo = SlaveInformationManager.Default.GetInfo(sData0.ProductCode, sData1.Version);
                        SlaveObject object0 = sInfo.ObjectDictionary[key0];
                        if (((!object0.IsCom() && !object0.Is402()) || AppUser.Default.IsAdmin()) &&
                            !Operation.CompareValue(sData0.DataDictionary[key0], sData1.DataDictionary[key0])) {
                            // SlaveName joins the description name and slave number, e.g. name "X"
                            // on slave 3 gives "X_3". Both values are formatted with the same
                            // description.
                            ObjectItems2.Add(new ObjectItemCompareViewModel() {
                                Number = number++,
                                SlaveName = string.Format("{0}_{1}", sInfo.Name, key),
                                Index = object0.Index,
                                SubIndex = object0.SubIndex,
                                Name = object0.Name,
                                Value0 = Model.GetValueString(object0, sData0.DataDictionary[key0], object0.NumberStyle),
                                Value1 = Model.GetValueString(object0, sData1.DataDictionary[key0], object0.NumberStyle),
                                Access = object0.Access
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 上传选中从站的数据.
        /// </summary>
        public void Upload(SlaveViewModel slave, OperationProgressViewModel progressVM, ObjectStatusViewModel objectStatusVM) {
            progressVM.Detail = slave.Name + "_" + slave.Number;
            SlaveInformation info = SlaveInformationManager.Default.GetInfo(slave.PID, slave.Version);

            // Progress is the number of objects done divided by the number of stored values: with
            // 200 stored values, 50 objects give 0.25.
            double totalCount = dataMap0[slave.Number].DataDictionary.Count;
            double currentCount = 0;
            foreach (SlaveObject item in info.ObjectDictionary.Values) {
                if (progressVM.TokenSource.IsCancellationRequested) {
                    progressVM.Close();
                    return;
                }
                // The combined index/subindex key is the one DataDictionary is indexed by; the
                // lookup throws if the slave's data has no entry for this object.
                uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                byte[] bytes = dataMap0[slave.Number].DataDictionary[key];
                SdoResponse response = Model.UploadObjectEx(item, slave.Number, bytes);
                if (!response.Success) {
                    objectStatusVM.Objects.Add(new ObjectItemStatusViewModel(progressVM.Detail, slave.Number, item, response.GetErrorMessage()));
                }
                currentCount++;
                progressVM.Progress = currentCount / totalCount;
            }
            // The parent refresh runs only after a full pass, never after cancellation.
            parent.RefreshObject(slave.Number);
            progressVM.Close();
        }
        /// <summary>
        /// 打开从站参数文件.
        /// </summary>
        public void Open() {
            // FilePath changes only when the dialog reports success; cancelling keeps the previous
            // path.
            string path;
            if (Operation.OpenFileDialog(out path)) {
                FilePath = path;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChanged(string propertyName) {
            // Copying the handler to a local keeps a subscriber removed between the null check and
            // the call from causing a null invocation.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
                propertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
