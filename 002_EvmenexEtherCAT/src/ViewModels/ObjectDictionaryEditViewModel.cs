/*
 * Builds and maintains a slave-by-slave navigation tree over object dictionary index ranges, and
 * propagates checkbox selection from that tree onto per-slave object item lists. Each slave root
 * gets up to three subtrees: a communication block, a vendor block shaped by the slave's
 * application protocol and axis count, and a 402 block. Slave information is looked up from
 * SlaveInformationManager.Default by PID and version, and a slave whose PID is invalid or unknown
 * gets a bare root node. SelectObjectItem matches a tree node's Index/Count range against the
 * items in objectsDic for that slave. Reset empties every collection and restores the scalar
 * properties.
 */
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// View model bound to an object dictionary editing view; every public property raises
    /// PropertyChanged only when its value actually changes.
    /// </summary>
    public class ObjectDictionaryEditViewModel : INotifyPropertyChanged
    {
        private string treeHeader;
        private bool isAllSelected;
        /// <summary>
        /// One root node per slave, each carrying Index 0 and Count 0 so that SelectObjectItem
        /// treats it as the select-all node for that slave.
        /// </summary>
        private ObservableCollection<TreeNode<ObjectIndexViewModel>> slaveNavigation;
        private ObjectNavigationViewModel objectNavigation;
        private ObservableCollection<ObjectItemViewModel> objectItems;
        private string index;
        private string subIndex;

        /// <summary>
        /// Object items grouped by slave number; SelectObjectItem matches tree ranges against these
        /// lists. This class only reads and clears it, while InitializeObjectItems and
        /// UpdateSlaveObjects are empty virtual hooks.
        /// </summary>
        protected readonly Dictionary<int, List<ObjectItemViewModel>> objectsDic;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObjectDictionaryEditViewModel()
        {
            // Collections are assigned through the property setters, so the view is notified and
            // SlaveNavigation is never null for the navigation methods below.
            this.SlaveNavigation = new ObservableCollection<TreeNode<ObjectIndexViewModel>>();
            this.ObjectItems = new ObservableCollection<ObjectItemViewModel>();
            this.ObjectNavigation = new ObjectNavigationViewModel();
            this.TreeHeader = "网卡型号";
            this.Index = string.Empty;
            this.SubIndex = string.Empty;
            this.objectsDic = new Dictionary<int, List<ObjectItemViewModel>>();
    }

        public string TreeHeader
        {
            set
            {
                if (string.Equals(this.treeHeader, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.treeHeader = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(TreeHeader)));
            }
        
            get
            {
                return this.treeHeader;
            }
        }

        public bool IsAllSelected
        {
            set
            {
                // Value comparison suppresses redundant change events, so setting the same value
                // again, as Reset does, raises nothing.
                if (isAllSelected==value)
                {
                    return;
                }

                this.isAllSelected = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsAllSelected)));
            }
            get
            {
                return isAllSelected;
            }
        }

        public ObservableCollection<TreeNode< ObjectIndexViewModel>> SlaveNavigation
        {
            set
            {
                // Reference equality on the collection: replacing it with the same instance is a
                // no-op, while a new instance notifies even if its contents are equal.
                if (object.Equals(this.SlaveNavigation, value))
                {
                    return;
                }
                this.slaveNavigation = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SlaveNavigation)));
            }
            get
            {
                return this.slaveNavigation;
            }
        }

        public ObjectNavigationViewModel ObjectNavigation
        {
            set
            {
                if (object.Equals(this.objectNavigation, value))
                {
                    return;
                }
                this.objectNavigation = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ObjectNavigation)));
            }
            get
            {
                return this.objectNavigation;
            }
        }

        public ObservableCollection<ObjectItemViewModel> ObjectItems
        {
            set
            {
                if (object.Equals(this.ObjectItems, value))
                {
                    return;
                }
                this.objectItems = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ObjectItems)));
            }
            get
            {
                return this.objectItems;
            }
        }

        public string Index
        {
            set
            {
                if (string.Equals(this.index, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.index = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Index)));
            }
            get
            {
                return this.index;
            }
        }

        public string SubIndex
        {
            set
            {
                if (string.Equals(this.subIndex, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.subIndex = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SubIndex)));
            }
            get
            {
                return this.subIndex;
            }
        }

        /// <summary>
        /// 初始化参数相关导航
        /// </summary>
        public virtual void InitializeNavigation(IEnumerable<SlaveViewModel> slaves)
        {
            // Rebuilds the whole tree from scratch, so calling it twice does not duplicate slaves.
            this.SlaveNavigation.Clear();
            foreach (var slave in slaves)
            {
                // The root's label joins the name and number, for example "Drive_3" for slave 3
                // named Drive.
                var node = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{slave.Name}_{slave.Number}", 0, 0, slave.Number));
                // Subtrees are built only for a valid PID whose PID/version pair is registered;
                // otherwise the root stays childless.
                if (slave.PID != Operation.InvalidPID && SlaveInformationManager.Default.Contain(slave.PID, slave.Version))
                    this.InitializeNavigation(node, SlaveInformationManager.Default.GetInfo(slave.PID, slave.Version), slave.Number);

                this.SlaveNavigation.Add(node);
            }
        }

        /// <summary>
        /// 添加电机资源相关导航
        /// </summary>
        public virtual void AddNavigationNode(string name, uint pid, int number, SlaveVersion version)
        {
            // Same construction as InitializeNavigation, appended at the end of the tree.
            var node = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{name}_{number}", 0, 0, number));
            if (pid != Operation.InvalidPID && SlaveInformationManager.Default.Contain(pid, version))
                this.InitializeNavigation(node, SlaveInformationManager.Default.GetInfo(pid, version), number);

            this.SlaveNavigation.Add(node);
        }

        /// <summary>
        /// 插入电机资源相关导航
        /// </summary>
        public virtual void InsertNavigationNode(string name, uint pid, int number, SlaveVersion version)
        {
            var node = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{name}_{number}", 0, 0, number));
            if (pid != Operation.InvalidPID && SlaveInformationManager.Default.Contain(pid, version))
                this.InitializeNavigation(node, SlaveInformationManager.Default.GetInfo(pid, version), number);

            // Slave numbers are treated as 1-based positions: number 1 goes to the front. A number
            // outside 1..Count+1 makes ObservableCollection.Insert throw
            // ArgumentOutOfRangeException.
            this.SlaveNavigation.Insert(number - 1, node);
        }

        /// <summary>
        /// 创建通信对象导航
        /// </summary>
        private TreeNode<ObjectIndexViewModel> CreateComNode(SlaveInformation info, int number)
        {
            int index;
            // The range is first the per-axis size of each PDO mapping block, then reused for the
            // tail block.
            int range = 16;
            TreeNode<ObjectIndexViewModel> node = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel("通信对象", 0x1000, 0x1000, number));
            // The 1000h child covers 0x1000..0x13FF (Count 0x400).
            node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x1000:X}h", 0x1000, 0x400, number)));

            for (int i = 0; i < info.AxisCount; i++)
            {
                // Each axis gets a 16-index slice; with AxisCount 2 the children are 1600h and
                // 1610h, then 1A00h and 1A10h below.
                index = 0x1600 + range * i;
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, range, number)));
            }

            for (int i = 0; i < info.AxisCount; i++)
            {
                index = 0x1A00 + range * i;
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, range, number)));
            }

            // The final child spans 1C00h up to, but not including, 2000h, giving Count 0x400.
            index = 0x1C00;
            range = 0x2000 - index;
            node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, range, number)));
          
            return node;
        }

        /// <summary>
        /// Helper that wraps one ObjectIndexViewModel in a tree node; only the Gmd builder uses it.
        /// </summary>
        private TreeNode<ObjectIndexViewModel> CreateNode(string name,  int index, int range, int number)
        {
            return new TreeNode<ObjectIndexViewModel>(new  ObjectIndexViewModel(name, index, range, number));
        }

        /// <summary>
        /// 创建gmd厂商对象集合
        /// </summary>
        private TreeNode<ObjectIndexViewModel> CreateGmdFacNode(SlaveInformation info, int number)
        {
            int index = 0;
            // Each axis owns an 0x800-wide slice: with two axes, axis 1 starts at 0x2000 and axis
            // 2 at 0x2800.
            int range = 0x800;
            int axisCount = info.AxisCount;

            var node = CreateNode("厂商对象", 0x2000, 0x4000, number);
            // A single axis gets one 2000h child spanning 0x4000 indices, and only if that block
            // exists. An AxisCount of zero or less leaves the vendor node empty.
            if (axisCount == 1)
            {
                if (info.ContainBlock(0x2000))
                    node.Children.Add(CreateNode($"{0x2000:X}h", 0x2000, 0x4000, number));
            }
            else if (axisCount > 1)
            {
                for (int i = 0; i < axisCount; i++)
                {
                    index = 0x2000 + range * i;
                    var child = CreateNode($"轴{i + 1}", index, range, number);
                    // Each axis node holds one leaf with the same start and range, labelled with
                    // the hex start index.
                    child.Children.Add(CreateNode($"{index:X}h", index, range, number));
                    node.Children.Add(child);
                }
            }
            return node;
        }

        /// <summary>
        /// 创建厂商对象列表
        /// </summary>
        private TreeNode<ObjectIndexViewModel> CreateFacNode(SlaveInformation info, int number)
        {
            int index;
            // The per-axis stride for the vendor area comes from the slave information rather than
            // a fixed constant.
            int range = info.GetAxisRange(0x2000);
            int axisCount = info.AxisCount;

            var node = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel("厂商对象", 0x2000, 0x4000, number));
            // Single-axis layout: eight fixed 0x100-wide blocks from 2000h to 2700h, then optional
            // 0x1000-wide blocks for 3000h, 4000h and 5000h when the slave declares them.
            if (axisCount == 1)
            {
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2000:X}h", 0x2000, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2100:X}h", 0x2100, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2200:X}h", 0x2200, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2300:X}h", 0x2300, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2400:X}h", 0x2400, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2500:X}h", 0x2500, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2600:X}h", 0x2600, 0x100, number)));
                node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x2700:X}h", 0x2700, 0x100, number)));
                if (info.ContainBlock(0x3000)) node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x3000:X}h", 0x3000, 0x1000, number)));
                if (info.ContainBlock(0x4000)) node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x4000:X}h", 0x4000, 0x1000, number)));
                if (info.ContainBlock(0x5000)) node.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{0x5000:X}h", 0x5000, 0x1000, number)));
            }
            else
            {
                // The multi-axis branch also runs for AxisCount 0 or less; the loop body then
                // never executes and the vendor node has no axis children.
                for (int i = 0; i < axisCount; i++)
                {
                    range = info.GetAxisRange(0x2000);
                    var child = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"轴{i + 1}", (0x2000 + range * i), range, number));
                    // Eight leaves per axis, each shifted by the axis stride: with a range of
                    // 0x800, axis 2 gets 2800h through 2F00h.
                    for (int j = 0x2000; j <= 0x2700; j += 0x100)
                    {
                        index = j + range * i;
                        child.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, 0x100, number)));
                    }

                    // The 3000h and 4000h blocks are split per axis only for exactly two axes, and
                    // they use the stride reported for 5000h, not for 3000h or 4000h.
                    if (axisCount == 2 && info.ContainBlock(0x3000))
                    {
                        range = info.GetAxisRange(0x5000);
                        index = 0x3000 + range * i;
                        child.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, range, number)));
                    }

                    if (axisCount == 2 && info.ContainBlock(0x4000))
                    {
                        range = info.GetAxisRange(0x5000);
                        index = 0x4000 + range * i;
                        child.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, range, number)));
                    }

                    // The 5000h block is added for any axis count above one whenever the slave
                    // declares it, offset by the 5000h stride.
                    if (info.ContainBlock(0x5000))
                    {
                        range = info.GetAxisRange(0x5000);
                        index = 0x5000 + range * i;
                        child.Children.Add(new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"{index:X}h", index, range, number)));
                    }
                    node.Children.Add(child);
                }
            }

            return node;
        }

        /// <summary>
        /// 初始化402对象树
        /// </summary>
        private TreeNode<ObjectIndexViewModel> Create402Node(SlaveInformation info, int number)
        {
            int axisCount = info.AxisCount;
            // Stride between axes in the 402 area, as reported by the slave information for
            // 0x6000.
            int range = info.GetAxisRange(0x6000);
            TreeNode<ObjectIndexViewModel> node = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel("402对象", 0x6000, 0x3000, number));

            // A single-axis slave gets a childless 402 node covering 0x6000..0x8FFF (Count
            // 0x3000).
            if (axisCount > 1)
            {
                for (int i = 0; i < axisCount; i++)
                {
                    // Each axis child starts at 0x6000 plus its stride and spans 0x5FF indices, so
                    // the last index of the slice (start + 0x5FE) is not matched by
                    // SelectObjectItem.
                    var child = new TreeNode<ObjectIndexViewModel>(new ObjectIndexViewModel($"轴{i + 1}", (0x6000 + range * i), 0x5FF, number));
                    node.Children.Add(child);
                }
            }

            return node;
        }

        /// <summary>
        /// 初始化导航
        /// </summary>
        private void InitializeNavigation(TreeNode<ObjectIndexViewModel> node, SlaveInformation info, int number)
        {
            // Child order under each slave is fixed: communication, then vendor, then 402.
            node.Children.Add(CreateComNode(info, number));
            // Gmd slaves get the uniform 0x800-per-axis vendor layout, and every other protocol
            // gets the block-by-block layout.
            if (info.AppProtocol == AppProtocol.Gmd)
            {
                node.Children.Add(CreateGmdFacNode(info, number));
            }
            else
            {
                node.Children.Add(CreateFacNode(info, number));
            }
            node.Children.Add(Create402Node(info, number));
        }

        public virtual void InitializeObjectItems(int number, uint pid, SlaveVersion version) { }

        /// <summary>
        /// 重置信息
        /// </summary>
        public virtual void Reset()
        {
            // Nested collections on ObjectNavigation are emptied before their parent lists, so any
            // other holder of the same inner collections also sees them emptied.
            if (this.ObjectNavigation.通信对象VM.IndexCollection != null)
                this.ObjectNavigation.通信对象VM.IndexCollection.Clear();

            if (this.ObjectNavigation.厂商对象VM.AxisCollection != null)
            {
                foreach (var axis in this.ObjectNavigation.厂商对象VM.AxisCollection)
                {
                    axis.IndexCollection?.Clear();
                }
                this.ObjectNavigation.厂商对象VM.AxisCollection.Clear();
            }

            if (this.ObjectNavigation._402对象VM.AxisCollection != null)
            {
                foreach (var axis in this.ObjectNavigation._402对象VM.AxisCollection)
                {
                    axis.IndexCollection?.Clear();
                }
                this.ObjectNavigation._402对象VM.AxisCollection.Clear();
            }

            // Each per-slave list is cleared before the dictionary itself, so lists still
            // referenced elsewhere become empty too.
            foreach (var item in this.objectsDic)
            {
                item.Value.Clear();
            }

            this.objectsDic.Clear();
            // TreeHeader ends up empty here, not restored to the constructor's initial label.
            this.SlaveNavigation.Clear();
            this.TreeHeader = string.Empty;
            this.IsAllSelected = false;
            this.Index = string.Empty;
            this.SubIndex = string.Empty;
        }

        /// <summary>
        /// 更新已选列表
        /// </summary>
        private void SelectNode(TreeNode<ObjectIndexViewModel> vm, bool select)
        {
            // Depth-first: every descendant of the node gets the flag. The node's own IsSelected
            // is left untouched, since it is the source of the value.
            for (int j = 0; j < vm.Children.Count; j++)
            {
                vm.Children[j].Item.IsSelected = select;
                this.SelectNode(vm.Children[j], select);
            }
        }

        /// <summary>
        /// 选择对象条目
        /// </summary>
        public void SelectObjectItem(TreeNode<ObjectIndexViewModel> vm)
        {
            // The node's Number picks the slave's item list, and Index/Count give the inclusive
            // index window, read before any propagation.
            int number = vm.Item.Number;
            int index = vm.Item.Index;
            int count = vm.Item.Count;
            bool select = vm.Item.IsSelected;

            //全选/全不选
            if (index == 0 && count == 0)
            {
                // A slave root (Index 0, Count 0) selects or clears every item of that slave. A
                // slave with no entry in objectsDic changes no items, but the tree below is still
                // updated.
                if (this.objectsDic.ContainsKey(number))
                {
                    foreach (var child in this.objectsDic[number])
                    {
                        child.IsSelected = select;
                    }
                }
            }
            //选择一类对象
            else if (this.objectsDic.ContainsKey(number))
            {
                foreach (var child in this.objectsDic[number])
                {
                    // The window is inclusive at both ends: a node at 0x1600 with Count 16 affects
                    // items with indices 0x1600 through 0x160F.
                    if (child.Item.Index >= index && child.Item.Index <= index + count - 1)
                    {
                        child.IsSelected = select;
                    }
                }
            }

            // The tree is updated even when no item list matched, keeping child checkboxes
            // consistent with the clicked node.
            this.SelectNode(vm, select);
        }

        /// <summary>
        /// Overridable hook with an empty body here; calling it on this class has no effect.
        /// </summary>
        public virtual void UpdateSlaveObjects(int slaveNumber, SlaveVersion version){ }

        /// <summary>
        /// Filtered overload: an index/sub-index window, also with an empty body in this class.
        /// </summary>
        public virtual void UpdateSlaveObjects(int slaveNumber, int filterIndex, int filterCount, int filterSubIndex, int filterSubCount) { }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler.Invoke(this, eventArgs);
            }
        }
    }
}
