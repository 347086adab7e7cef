/*
 * Edits the object dictionaries of a list of drives without a live connection. Each navigation
 * node is numbered from 1 and owns a SlaveData in dataMap under the same number. Its editable rows
 * are cached per number in objectsDic and copied into ObjectItems for display. Nodes are added,
 * inserted or removed through the navigation overrides and the Insert/Remove context menu, and
 * every shift renumbers the node, its data and its cached rows together so all three stay keyed
 * alike. Save writes selected edits into the byte buffers and serializes everything with the node
 * count, and Load replaces all state from a file.
 */
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.ViewModels
{
    public class OfflineObjectDictionaryViewModel : ObjectDictionaryEditViewModel
    {
        /// <summary>
        /// Creates the empty data map first, then builds the device editor with a reference back to
        /// this view model and initializes it.
        /// </summary>
        public OfflineObjectDictionaryViewModel()
        {
            TreeHeader = "设备";

            dataMap = new Dictionary<int, SlaveData>();

            DeviceEditVM = new OfflineDeviceEditViewModel(this);
            DeviceEditVM.InitializeSlaveDevice();
        }

        private OfflineDeviceEditViewModel _deviceEditVM;

        /// <summary>
        /// Device picker state used by the insert dialog; InsertNode sets IsAdd and InsertNumber on
        /// it before opening the dialog.
        /// </summary>
        public OfflineDeviceEditViewModel DeviceEditVM
        {
            get { return _deviceEditVM; }
            set { if (Equals(_deviceEditVM, value)) { return; } _deviceEditVM = value; this.OnPropertyChanged(); }
        }

        /// <summary>
        /// Drive data keyed by node number, which is 1-based and equal to the node's position in
        /// SlaveNavigation. Load replaces the whole map, and inserts and removals rekey it.
        /// </summary>
        private Dictionary<int, SlaveData> dataMap;

        /// <summary>
        /// Fills ObjectItems for one drive. A cached row list is reused; otherwise rows are built
        /// from the product information for pid and version and cached, as an empty list if no
        /// information exists, so a number is never rebuilt. Hidden rows are listed only when the
        /// current user is an admin.
        /// </summary>
        public override void InitializeObjectItems(int number, uint pid, SlaveVersion version)
        {
            if (objectsDic.ContainsKey(number))
            {
                ObjectItems.Clear();
                foreach (var item in objectsDic[number])
                {
                    if (item.Item.Visible)
                    {
                        ObjectItems.Add(item);
                    }
                    else
                    {
                        if (AppUser.Default.IsAdmin())
                        {
                            ObjectItems.Add(item);
                        }
                    }
                }
            }
            else
            {
                List<ObjectItemViewModel> model = new List<ObjectItemViewModel>();
                // When information exists, dataMap must already hold number, because every row
                // binds to that drive's SlaveData and the indexer throws on a missing key.
                if (SlaveInformationManager.Default.GetInfo(pid, version) != null)
                {
                    foreach (var item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary)
                    {
                        ObjectItemViewModel vm = new ObjectItemViewModel(item.Value, dataMap[number], true);
                        vm.RefreshValueString();
                        // Rows built here pass true and are marked unmodified; the filtered
                        // UpdateSlaveObjects builds them differently, and whichever runs first
                        // decides the cached rows for that number.
                        vm.IsModified = false;
                        model.Add(vm);
                    }
                }
                objectsDic.Add(number, model);
                ObjectItems.Clear();
                foreach (var item in objectsDic[number])
                {
                    if (item.Item.Visible)
                    {
                        ObjectItems.Add(item);
                    }
                    else
                    {
                        if (AppUser.Default.IsAdmin())
                        {
                            ObjectItems.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a drive's SlaveData from its product information and writes each object's
        /// default value into its byte buffer. Information for pid and version must exist, and
        /// number must not be in dataMap yet, since Dictionary.Add throws on a duplicate key.
        /// Navigation nodes and menus are left alone.
        /// </summary>
        public void Add(int number, uint pid, SlaveVersion version)
        {
            SlaveInformation info = SlaveInformationManager.Default.GetInfo(pid, version);
            SlaveData data = info.CreateData();
            data.Number = number;
            dataMap.Add(number, data);
            foreach (var item in info.ObjectDictionary.Values)
            {
                // The buffer is found by the key CreateIndex builds from index and subindex, the
                // same key Save uses, so CreateData must provide a buffer for every object.
                uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                byte[] bytes = dataMap[number].DataDictionary[key];
                Model.SetValueString(item, item.Default, bytes);
            }
        }

        /// <summary>
        /// Only rows that have been built (present in objectsDic), are writable and are selected
        /// get written; an edited row that is not selected keeps its old bytes. Each written row
        /// then shows the stored value and loses its selected and modified states.
        /// </summary>
        public void Save()
        {
            foreach (var list in objectsDic.Values)
            {
                foreach (var item in list)
                {
                    if (!item.IsReadOnly && item.IsSelected)
                    {
                        uint key = Operation.CreateIndex(item.Item.Index, item.Item.SubIndex);
                        byte[] bytes = item.Data.DataDictionary[key];
                        string valueStr = item.EditValueString;
                        Model.SetValueString(item.Item, valueStr, bytes);
                        item.RefreshValueString();

                        item.IsSelected = false;
                        item.IsModified = false;
                    }
                }
            }

            // The node count travels separately because dataMap has no entry for placeholder nodes
            // without a valid product; Load recreates those from the count.
            SlaveDocument document = new SlaveDocument(SlaveNavigation.Count, dataMap);

            Operation.Erease1010_1011(document.Data);
            Operation.Serialize(document);
        }

        public void Load()
        {
            string path;
            if (!Operation.OpenFileDialog(out path))
            {
                return;
            }

            SlaveDocument document = Operation.Deserialize(path);
            if (document == null)
            {
                Operation.ShowWarning("Node Master Studio", "对象字典数据文件加载失败！");
                return;
            }

            Operation.Erease1010_1011(document.Data);

            // Reset runs before dataMap is swapped, so it empties the buffers of the old drives,
            // not the ones just loaded.
            Reset();

            TreeHeader = "设备";
            dataMap = document.Data;
            int count = document.Count;

            // The base method is called because the override here would create fresh SlaveData and
            // Add it under a number the loaded map already holds. Numbers without data become
            // placeholders with InvalidPID and version 0.0.0; e.g. Count 3 with data for 1 and 3
            // makes node 2 a placeholder.
            for (int i = 1; i <= count; i++)
            {
                if (dataMap.ContainsKey(i))
                {
                    // The loaded product code and version must resolve to product information,
                    // whose Name titles the node.
                    string nodeName = SlaveInformationManager.Default.GetInfo(dataMap[i].ProductCode, dataMap[i].Version).Name;
                    base.AddNavigationNode(nodeName, dataMap[i].ProductCode, i, dataMap[i].Version);
                }
                else
                {
                    base.AddNavigationNode("未知设备", Operation.InvalidPID, i, new SlaveVersion(0, 0, 0));
                }
            }

            // The override that attaches these entries was bypassed above, so every node,
            // placeholders included, gets Insert and Remove here.
            foreach (TreeNode<ObjectIndexViewModel> item in SlaveNavigation)
            {
                List<ObjectIndexMenuItemViewModel> menuItems = new List<ObjectIndexMenuItemViewModel>();
                ObjectIndexMenuItemViewModel menuItem = new ObjectIndexMenuItemViewModel(InsertNode);
                menuItem.Title = "插入";
                menuItems.Add(menuItem);
                menuItem = new ObjectIndexMenuItemViewModel(RemoveNode);
                menuItem.Title = "删除";
                menuItems.Add(menuItem);
                item.Item.MenuVisiable = true;
                item.Item.MenuItems = menuItems;
            }


        }

        /// <summary>
        /// Ignores nodes not in SlaveNavigation; otherwise passes the node's number to the device
        /// picker as the insert position, with IsAdd false, and opens the picker dialog.
        /// </summary>
        public void InsertNode(TreeNode<ObjectIndexViewModel> node)
        {
            if (!SlaveNavigation.Contains(node))
            {
                return;
            }

            DeviceEditVM.IsAdd = false;
            DeviceEditVM.InsertNumber = node.Item.Number;
            Operation.SelectDeviceDialog(DeviceEditVM);
        }

        /// <summary>
        /// Removes a drive and closes the gap so numbers stay 1..Count: the node, its data and its
        /// cached rows are dropped, then each later node shifts down by one.
        /// </summary>
        public void RemoveNode(TreeNode<ObjectIndexViewModel> node)
        {
            if(SlaveNavigation.Count == 0)
            {
                return;
            }

            if (!SlaveNavigation.Contains(node))
            {
                return;
            }

            SlaveNavigation.Remove(node);
            node.Item.MenuVisiable = false;
            node.Item.MenuItems = null;
            dataMap.Remove(node.Item.Number);
            objectsDic.Remove(node.Item.Number);

            // Walking upward avoids key collisions: the removed number is free first, and each
            // shift frees the key the next node moves into. E.g. removing 2 from drives 1 to 4
            // moves drive 3 to key 2, then drive 4 to key 3, and a title X_4 becomes X_3.
            for (int i = 1; i <= SlaveNavigation.Count; i++)
            {
                if (SlaveNavigation[i - 1].Item.Number != i)
                {
                    string title = SlaveNavigation[i - 1].Item.Title;
                    // Only the text after the first underscore is replaced; titles without an
                    // underscore keep their old text.
                    int index = title.IndexOf('_');
                    if (index != -1)
                    {
                        SlaveNavigation[i - 1].Item.Title = title.Remove(index + 1) + i.ToString();
                    }
                    int curNum = SlaveNavigation[i - 1].Item.Number;
                    int newNum = i;
                    if (dataMap.ContainsKey(curNum))
                    {
                        SlaveData data = dataMap[curNum];
                        data.Number = newNum;
                        dataMap.Remove(curNum);
                        dataMap.Add(newNum, data);
                    }
                    // The cached rows move with their drive.
                    if (objectsDic.Remove(curNum, out var items))
                        objectsDic.Add(newNum, items);
                    // Child nodes carry the number too, so the whole subtree is renumbered.
                    RefreshNodeNumber(SlaveNavigation[i - 1], i);
                }
                else
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Empties each drive's byte dictionary before dropping the map, so SlaveData objects still
        /// referenced elsewhere are emptied too.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            foreach (SlaveData item in dataMap.Values)
            {
                item.DataDictionary.Clear();
            }
            dataMap.Clear();

        }

        /// <summary>
        /// Takes the stored product code but the version passed in, unlike the filtered overload,
        /// which reads both from the stored data.
        /// </summary>
        public override void UpdateSlaveObjects(int slaveNumber, SlaveVersion version)
        {
            if (dataMap.ContainsKey(slaveNumber))
            {
                uint pid = dataMap[slaveNumber].ProductCode;
                InitializeObjectItems(slaveNumber, pid, version);
            }
            else
            {
                // As in the filtered overload, the collection is cleared and kept.
                ObjectItems.Clear();
            }
        }

        /// <summary>
        /// Same cache-then-build flow as InitializeObjectItems, with Filter checked before
        /// visibility. The cache keeps all rows, so a later call with a different filter needs no
        /// rebuild.
        /// </summary>
        public override void UpdateSlaveObjects(int slaveNumber, int filterIndex, int filterCount, int filterSubIndex, int filterSubCount)
        {
            if (dataMap.ContainsKey(slaveNumber))
            {
                uint pid = dataMap[slaveNumber].ProductCode;
                SlaveVersion version = dataMap[slaveNumber].Version;
                if (objectsDic.ContainsKey(slaveNumber))
                {
                    ObjectItems.Clear();
                    foreach (var item in objectsDic[slaveNumber])
                    {
                        if (Filter(item, filterIndex, filterCount, filterSubIndex, filterSubCount))
                        {
                            if (item.Item.Visible)
                            {
                                ObjectItems.Add(item);
                            }
                            else
                            {
                                if (AppUser.Default.IsAdmin())
                                {
                                    ObjectItems.Add(item);
                                }
                            }
                        }
                    }
                }
                else
                {
                    List<ObjectItemViewModel> model = new List<ObjectItemViewModel>();
                    if (SlaveInformationManager.Default.GetInfo(pid, version) != null)
                    {
                        foreach (var item in SlaveInformationManager.Default.GetInfo(pid, version).ObjectDictionary)
                        {
                            // Rows built here pass false and keep whatever IsModified their
                            // construction and refresh leave.
                            ObjectItemViewModel vm = new ObjectItemViewModel(item.Value, dataMap[slaveNumber], false);
                            vm.RefreshValueString();
                            model.Add(vm);
                        }
                    }
                    objectsDic.Add(slaveNumber, model);
                    ObjectItems.Clear();
                    foreach (var item in objectsDic[slaveNumber])
                    {
                        if (Filter(item, filterIndex, filterCount, filterSubIndex, filterSubCount))
                        {
                            if (item.Item.Visible)
                            {
                                ObjectItems.Add(item);
                            }
                            else
                            {
                                if (AppUser.Default.IsAdmin())
                                {
                                    ObjectItems.Add(item);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                ObjectItems.Clear();
            }
        }

        /// <summary>
        /// Matches inclusive ranges, and a count of 0 turns a range off. E.g. filterIndex 0x6000
        /// with filterCount 0x10 passes indexes 0x6000 to 0x600F; adding filterSubIndex 1 and
        /// filterSubCount 2 keeps only subindexes 1 and 2. With filterCount 0 the subindex range is
        /// ignored too.
        /// </summary>
        private bool Filter(ObjectItemViewModel vm, int filterIndex, int filterCount, int filterSubIndex, int filterSubCount)
        {
            if (filterCount == 0)
            {
                return true;
            }
            if (filterSubCount == 0)
            {
                return (vm.Item.Index >= filterIndex) && !(vm.Item.Index > filterIndex + filterCount - 1);
            }
            return (vm.Item.Index >= filterIndex) && vm.Item.Index <= filterIndex + filterCount - 1 && vm.Item.SubIndex >= filterSubIndex && !(vm.Item.SubIndex > filterSubIndex + filterSubCount - 1);
        }

        /// <summary>
        /// Sets the number on the node and, depth-first, on every descendant.
        /// </summary>
        private void RefreshNodeNumber(TreeNode<ObjectIndexViewModel> node, int number)
        {
            node.Item.Number = number;
            if (node.Children.Count == 0)
            {
                return;
            }
            foreach (TreeNode<ObjectIndexViewModel> childNode in node.Children)
            {
                RefreshNodeNumber(childNode, number);
            }
        }

        /// <summary>
        /// For a real product, creates the drive's SlaveData with default values as Add does; a
        /// placeholder (InvalidPID) gets no data. The new node must sit at position number - 1,
        /// where it gets the Insert and Remove entries.
        /// </summary>
        public override void AddNavigationNode(string name, uint pid, int number, SlaveVersion version)
        {
            base.AddNavigationNode(name, pid, number, version);
            if (pid != Operation.InvalidPID)
            {
                SlaveInformation info = SlaveInformationManager.Default.GetInfo(pid, version);
                SlaveData data = info.CreateData();
                data.Number = number;
                dataMap.Add(number, data);
                foreach (var item in info.ObjectDictionary.Values)
                {
                    uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                    byte[] bytes = dataMap[number].DataDictionary[key];
                    Model.SetValueString(item, item.Default, bytes);
                }
            }
            List<ObjectIndexMenuItemViewModel> menuItems = new List<ObjectIndexMenuItemViewModel>();
            ObjectIndexMenuItemViewModel menuItem = new ObjectIndexMenuItemViewModel(InsertNode);
            menuItem.Title = "插入";
            menuItems.Add(menuItem);
            menuItem = new ObjectIndexMenuItemViewModel(RemoveNode);
            menuItem.Title = "删除";
            menuItems.Add(menuItem);
            SlaveNavigation[number - 1].Item.MenuItems = menuItems;
            SlaveNavigation[number - 1].Item.MenuVisiable = true;
        }



        /// <summary>
        /// Inserts a node at number and shifts later drives up by one so numbers stay equal to
        /// positions.
        /// </summary>
        public override void InsertNavigationNode(string name, uint pid, int number, SlaveVersion version)
        {
            base.InsertNavigationNode(name, pid, number, version);
            // Walking down from the last position avoids key collisions: the highest number moves
            // first into an unused key. E.g. with drives 1 to 3 and an insert at 2, drive 3 moves
            // to key 4 and drive 2 to key 3; a node already numbered as its position is skipped,
            // leaving key 2 for the data below.
            for (int i = SlaveNavigation.Count; i >= number; i--)
            {
                if (SlaveNavigation[i - 1].Item.Number != i)
                {
                    string title = SlaveNavigation[i - 1].Item.Title;
                    int index = title.IndexOf('_');
                    if (index != -1)
                    {
                        SlaveNavigation[i - 1].Item.Title = title.Remove(index + 1) + i.ToString();
                    }
                    int curNum = SlaveNavigation[i - 1].Item.Number;
                    int newNum = i;
                    if (dataMap.ContainsKey(curNum))
                    {
                        SlaveData data = dataMap[curNum];
                        data.Number = newNum;
                        dataMap.Remove(curNum);
                        dataMap.Add(newNum, data);
                    }
                    // The cached rows move with their drive.
                    if (objectsDic.Remove(curNum, out var items))
                        objectsDic.Add(newNum, items);
                    RefreshNodeNumber(SlaveNavigation[i - 1], i);
                }
                else
                {
                    continue;
                }
            }
            // Data is created only after the shift, since until then key number still belonged to
            // the displaced drive.
            if (pid != Operation.InvalidPID)
            {
                SlaveInformation info = SlaveInformationManager.Default.GetInfo(pid, version);
                SlaveData data = info.CreateData();
                data.Number = number;
                dataMap.Add(number, data);
                foreach (var item in info.ObjectDictionary.Values)
                {
                    uint key = Operation.CreateIndex(item.Index, item.SubIndex);
                    byte[] bytes = dataMap[number].DataDictionary[key];
                    Model.SetValueString(item, item.Default, bytes);
                }

            }
            List<ObjectIndexMenuItemViewModel> menuItems = new List<ObjectIndexMenuItemViewModel>();
            ObjectIndexMenuItemViewModel menuItem = new ObjectIndexMenuItemViewModel(InsertNode);
            menuItem.Title = "插入";
            menuItems.Add(menuItem);
            menuItem = new ObjectIndexMenuItemViewModel(RemoveNode);
            menuItem.Title = "删除";
            menuItems.Add(menuItem);
            SlaveNavigation[number - 1].Item.MenuItems = menuItems;
            SlaveNavigation[number - 1].Item.MenuVisiable = true;
        }
    }
}
