/*
 * Wraps one SlaveObject entry together with the device's SlaveData so a grid can show and edit its
 * value through IEditableObject. The constructor seeds the edit text: "---" when online, and the
 * entry's default when offline. It also builds ValueItems when the entry defines selectable
 * values. RefreshValueString looks up the stored data under the entry's index/sub-index key and
 * formats it. BeginEdit saves the edit text, and EndEdit either accepts the new text or restores
 * the saved text. Accepted text is reformatted in the entry's number style, and
 * IsModified/IsSelected are set by comparing it with the stored data. CancelEdit puts the saved
 * text back; inEdit keeps these calls paired.
 */
using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 对象字典项ViewModel
    /// </summary>
    public class ObjectItemViewModel : IEditableObject, INotifyPropertyChanged
    {
        public ObjectItemViewModel()
        { }

        /// <summary>
        /// data must be non-null, otherwise ArgumentNullException is thrown. obj is read at once
        /// for IsReadOnly, ForceType and Default.
        /// </summary>
        public ObjectItemViewModel(SlaveObject obj, SlaveData data, bool online = true)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            Item = obj;
            Data = data;
            Online = online;
            IsReadOnly = obj.IsReadOnly;
            IsSelected = false;
            IsModified = false;
            // Online items show the "---" placeholder until RefreshValueString reads real data.
            // Offline items start from the configured default.
            EditValueString = Online ? DefaultEditValueString : Item.Default;
            ValueString = Item.Default;
            // Read-only entries get an empty ForceType whatever the SlaveObject says.
            ForceType = IsReadOnly ? string.Empty : obj.ForceType;

            // With no value items the constructor returns early, so ValueItems stays null and
            // EnableSelectValue stays false.
            if (obj.ValueItems == null || obj.ValueItems.Count == 0)
            {
                EnableSelectValue = false;
                return;
            }

            EnableSelectValue = true;
            ValueItems = new ObservableCollection<ObjectItemValueViewModel>();  //添加下拉菜单数据
            foreach (var item in obj.ValueItems)
            {
                // Each option's text is its number formatted in that value item's own number
                // style.
                ValueItems.Add(new ObjectItemValueViewModel(item.Number, Operation.IntToString(item.Number, item.NumberStyle)));
            }
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        #region Item

        private SlaveObject _Item;
        /// <summary>
        /// 对象字典项
        /// </summary>
        public SlaveObject Item
        {
            get { return _Item; }
            set
            {
                if (!object.Equals(_Item, value))
                {
                    _Item = value;
                    OnPropertyChanged(nameof(Item));
                }
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// 从战设备对象字典
        /// </summary>
        public SlaveData Data { get; }

        #endregion

        #region ForceType

        private string _ForceType;
        /// <summary>
        /// 强制类型
        /// </summary>
        public string ForceType
        {
            get { return _ForceType; }
            set
            {
                if (!string.Equals(_ForceType, value, StringComparison.Ordinal))
                {
                    _ForceType = value;
                    OnPropertyChanged(nameof(ForceType));
                }
            }
        }

        #endregion

        #region EditValueString

        private string _EditValueString;
        /// <summary>
        /// 可编辑状态值
        /// </summary>
        public string EditValueString
        {
            get { return _EditValueString; }
            set
            {
                if (!string.Equals(_EditValueString, value, StringComparison.Ordinal))
                {
                    _EditValueString = value;
                    OnPropertyChanged(nameof(EditValueString));
                }
            }
        }

        #endregion

        #region ValueString

        private string _ValueString;
        /// <summary>
        /// 对象值
        /// </summary>
        public string ValueString
        {
            get { return _ValueString; }
            set
            {
                if (!string.Equals(_ValueString, value, StringComparison.Ordinal))
                {
                    _ValueString = value;
                    OnPropertyChanged(nameof(ValueString));
                }
            }
        }

        #endregion

        #region IsReadOnly

        private bool _IsReadOnly = false;
        /// <summary>
        /// 是否是只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                if (_IsReadOnly != value)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged(nameof(IsReadOnly));
                }
            }
        }

        #endregion

        #region IsSelected

        private bool _IsSelected = false;
        /// <summary>
        /// 是否选择
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        #endregion

        #region IsModified

        private bool _IsModified = false;
        /// <summary>
        /// 是否修改过
        /// </summary>
        public bool IsModified
        {
            get { return _IsModified; }
            set
            {
                if (this._IsModified != value)
                {
                    _IsModified = value;
                    OnPropertyChanged(nameof(IsModified));
                }
            }
        }

        #endregion

        #region EnableSelectValue

        private bool _EnableSelectValue = false;
        /// <summary>
        /// 是否允许使用下拉菜单
        /// </summary>
        public bool EnableSelectValue
        {
            get { return _EnableSelectValue; }
            set
            {
                if (_EnableSelectValue != value)
                {
                    _EnableSelectValue = value;
                    OnPropertyChanged(nameof(EnableSelectValue));
                }
            }
        }

        #endregion

        /// <summary>
        /// 表示是否需要去读取实时値
        /// <para>当本属性为True时，DefaultEditValueString应该初始化为“---”，表示该值为实时值，等待从站读取.</para>
        /// <para>当本属性为False时，DefaultEditValueString应该初始化为轴配置文件里的默认值，表示该值为缺省値.</para>
        /// </summary>
        public bool Online { get; }

        #region EditMode

        private EditMode _EditMode = EditMode.Option;
        /// <summary>
        /// 设置编辑模式
        /// </summary>
        public EditMode EditMode
        {
            get { return _EditMode; }
            set
            {
                if (_EditMode != value)
                {
                    _EditMode = value;
                    OnPropertyChanged(nameof(EditMode));
                }
            }
        }

        #endregion

        #region ValueItems

        private ObservableCollection<ObjectItemValueViewModel> _ValueItems;
        /// <summary>
        /// 对象选择列表
        /// </summary>
        public ObservableCollection<ObjectItemValueViewModel> ValueItems
        {
            get { return _ValueItems; }
            set
            {
                if (!object.Equals(ValueItems, value))
                {
                    _ValueItems = value;
                    OnPropertyChanged(nameof(ValueItems));
                }
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The edit text is reset to "---" first. If the key is missing from DataDictionary,
        /// ValueString keeps its earlier value, which starts as the default. Offline items then
        /// copy the formatted value into the edit text, so the grid shows the current data instead
        /// of the placeholder.
        /// </summary>
        public void RefreshValueString()
        {
            EditValueString = DefaultEditValueString;
            var key = Operation.CreateIndex(Item.Index, Item.SubIndex);
            if (Data.DataDictionary.ContainsKey(key))
            {
                ValueString = Model.GetValueString(Item, Data.DataDictionary[key], Item.NumberStyle);

                if (!Online)
                {
                    EditValueString = ValueString;
                }
            }
        }

        #region EndEdit & BeginEdit & CancelEdit

        /// <summary>
        /// 默认编辑值显示为“---”，表示等待从站读取值.
        /// </summary>
        public const string DefaultEditValueString = "---";

        /// <summary>
        /// backup holds the edit text captured by BeginEdit. inEdit turns a repeated BeginEdit into
        /// a no-op, so the first snapshot survives.
        /// </summary>
        private string backup = null;
        private bool inEdit = false;

        /// <summary>
        /// Begins an edit on a data item.
        /// </summary>
        public void BeginEdit()
        {
            if (inEdit)
                return;

            inEdit = true;
            // Empty edit text is not saved, so backup keeps whatever it held before, possibly
            // null.
            if (!string.IsNullOrEmpty(EditValueString))
                backup = EditValueString;
        }

        /// <summary>
        /// Ends an edit on a data item.
        /// </summary>
        public void EndEdit()
        {
            if (!inEdit)
                return;

            inEdit = false;

            // Values picked from the list are not parsed. They count as modified when the text
            // differs from the snapshot, and modified items become selected.
            if (EnableSelectValue)
            {
                IsModified = EditValueString != backup;
                IsSelected = IsModified;
                backup = null;
                return;
            }

            // Clearing the cell restores the snapshot instead of storing an empty value.
            if (string.IsNullOrEmpty(EditValueString))
            {
                EditValueString = backup;
                backup = null;
                return;
            }

            int radix = 0;
            // Hex input needs a 0x or 0X prefix, and decimal input may carry a sign. For example,
            // "0x1F" takes radix 16, "-5" takes radix 10, and "1F" matches neither pattern and is
            // restored.
            Regex regHexS = new Regex("^(0X|0x)[0-9A-Fa-f]+$");
            Regex regDecS = new Regex("^[-+]?[0-9]+$");

            bool hexS = regHexS.IsMatch(EditValueString);
            bool decS = regDecS.IsMatch(EditValueString);
            if (hexS | decS)
            {
                radix = hexS ? 16 : 10;
                // The entry decides whether the number fits. On failure the previous text comes
                // back.
                if (Model.ValidateValueString(Item, EditValueString, radix))
                {
                    var key = Operation.CreateIndex(Item.Index, Item.SubIndex);
                    // If the data for this key has not been read yet, the typed text stays as it
                    // is and IsModified is left unchanged.
                    if (Data.DataDictionary.ContainsKey(key))
                    {
                        // Modified means the typed number differs from the stored data, not from
                        // the text before editing.
                        IsModified = !Model.CompareValueString(Item, EditValueString, Data.DataDictionary[key], radix);
                        IsSelected = IsModified;
                       
                        // Convert.ToInt64 with radix 16 accepts the 0x prefix. The number is then
                        // rewritten in the entry's style, so "255" on a hex entry becomes "0xFF"
                        // and "0x10" on a decimal entry becomes "16".
                        long value = Convert.ToInt64(EditValueString, radix);
                        string format = Item.NumberStyle == NumberStyles.HexNumber ? "0x{0:X}" : "{0:D}";
                        // A negative value in a hex entry shows as the two's complement of the
                        // entry's width, so INT -5 becomes "0xFFFB".
                        if (value < 0 && Item.NumberStyle == NumberStyles.HexNumber)
                            value &= (1L << (8 * Item.Length)) - 1;
                        EditValueString = string.Format(format, value);
                    }
                }
                else
                {
                    EditValueString = backup;
                }
            }
            else
            {
                EditValueString = backup;
            }
            // Every path that gets this far drops the snapshot, ready for the next BeginEdit.
            backup = null;
        }

        /// <summary>
        /// Cancels an edit on a data item.
        /// </summary>
        public void CancelEdit()
        {
            if (!inEdit)
                return;

            inEdit = false;

            // Restores the text captured by BeginEdit, which undoes any typing in the cell.
            EditValueString = backup;
        }

        #endregion

        /// <summary>
        /// Returns the Number of the first option whose text equals valueString, or -1 if none
        /// matches. ValueItems must be non-null, and the constructor creates it only for entries
        /// that have value items.
        /// </summary>
        private int GetNumber(string valueString)
        {
            int number = -1;
            foreach(var item in ValueItems)
            {
                if(valueString == item.ValueString)
                {
                    number = item.Number;
                    break;
                }
            }
            return number;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
