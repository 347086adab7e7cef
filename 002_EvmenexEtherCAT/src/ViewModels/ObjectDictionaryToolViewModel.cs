/*
 * Lets a user read, write and save single object dictionary entries of the selected EtherCAT
 * slave, and shows each value in both hex and decimal. Read and Write share the same guards: a
 * slave is selected, it has a device, it is online, and the index texts are valid hex. Both then
 * move data through one 4-byte buffer, which also keeps the last value read or written. DataType
 * picks the width and signedness used to decode that buffer into HexValue and DecValue, and to
 * encode HexValue back into it. The On…Changed handlers keep the two text fields in step, and
 * enableUpdate stops each handler's write from converting straight back.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using PropertyChanged;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// PropertyChanged weaves change notification into every auto-property setter, so assigning
    /// HexValue, DecValue or DataType in code also updates the bound view.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class ObjectDictionaryToolViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Sized for the widest supported type, 32-bit. Read fills it from the slave and
        /// RefreshBuffer fills it from HexValue, low byte first. The Refresh methods and
        /// OnDataTypeChanged decode it again, so it is the one source of the current value.
        /// </summary>
        byte[] buffer = new byte[4];
        /// <summary>
        /// Cleared only while one text field is assigned from the other. The handler for the field
        /// being assigned then returns at once instead of converting the value back.
        /// </summary>
        bool enableUpdate = true;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="deviceManager"></param>
        public ObjectDictionaryToolViewModel(DeviceManager deviceManager)
        {
            this.SlavesVM = new ObservableCollection<SlaveViewModel>();
            // The position of each name is the DataType value that every switch in this class
            // tests: 0 UINT8, 1 INT8, 2 UINT16, 3 INT16, 4 UINT32, 5 INT32.
            this.DataTypes = new List<string> { "UINT8", "INT8", "UINT16", "INT16", "UINT32", "INT32" };
            this.DecValue = "0";
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// 属性变更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 从站集合视图模型
        /// </summary>
        public ObservableCollection<SlaveViewModel> SlavesVM { get; set; }

        /// <summary>
        /// 选择的从站视图模型
        /// </summary>
        public SlaveViewModel SelectedSlave { get; set; }

        /// <summary>
        /// 对象字典的索引
        /// </summary>
        public string Index { get; set; }

        /// <summary>
        /// 对象字典子索引
        /// </summary>
        public string SubIndex { get; set; }

        /// <summary>
        /// 数据类型列表
        /// </summary>
        public List<string> DataTypes { get; set; }

        /// <summary>
        /// 数据类型索引
        /// </summary>
        public int DataType { get; set; }

        /// <summary>
        /// 十进制数值
        /// </summary>
        public string DecValue { get; set; }

        /// <summary>
        /// 十六进制数值
        /// </summary>
        public string HexValue { get; set; }

        /// <summary>
        /// 返回状态
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 主站标签页是否显示
        /// </summary>
        public bool IsShow { get; set; }


        /// <summary>
        /// 从站管理器
        /// </summary>
        readonly DeviceManager deviceManager;

        /// <summary>
        /// 读取指定的对象字典的数值
        /// </summary>
        public void Read()
        {
            try
            {
                // Read returns silently when no slave is selected, when the slave has no device,
                // or when the index texts fail validation. Only an offline slave produces a
                // warning.
                if (this.SelectedSlave == null)
                {
                    return;
                }

                int id = this.SelectedSlave.Number;
                EtherCATDevice device = this.deviceManager.SelectDevice(id);
                if (device == null)
                {
                    return;
                }

                if (SlaveStatusManager.Default.IsSlaveOnline(this.SelectedSlave.Number) == false)
                {
                    Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                    return;
                }

                if (this.ValidateIndex())
                {
                    // After the prefix is stripped, "0x6040" parses to 0x6040. Text such as
                    // "10000" passes ValidateIndex but overflows ushort, and the resulting
                    // exception reaches the catch below as an error dialog.
                    ushort index = ushort.Parse(StripHexPrefix(this.Index), System.Globalization.NumberStyles.HexNumber);
                    byte subindex = byte.Parse(StripHexPrefix(this.SubIndex), System.Globalization.NumberStyles.HexNumber);

                    // Clearing first means any byte that ReadEx does not write reads as zero here,
                    // rather than as part of the previous value.
                    Array.Clear(buffer, 0, buffer.Length);
                    SdoResponse response;
                    int count;
                    response = device.ReadEx(index, subindex, buffer, out count);

                    // The buffer is decoded at the selected width. For example, bytes FE FF 00 00
                    // give 0xFE as UINT8, 0xFE as INT8 (-2 shown in two's complement), 0xFFFE as
                    // UINT16 and INT16, and 0xFFFE as UINT32.
                    if (this.DataType == 0)
                    {
                        byte tmp = buffer[0];
                        this.HexValue = "0x" + tmp.ToString("X");
                    }
                    else if (this.DataType == 1)
                    {
                        sbyte tmp = (sbyte)buffer[0];
                        this.HexValue = "0x" + tmp.ToString("X");
                    }
                    else if (this.DataType == 2)
                    {
                        ushort tmp = BitConverter.ToUInt16(buffer, 0);
                        this.HexValue = "0x" + tmp.ToString("X");
                    }
                    else if (this.DataType == 3)
                    {
                        Int16 tmp = BitConverter.ToInt16(buffer, 0);
                        this.HexValue = "0x" + tmp.ToString("X");
                    }
                    else if (this.DataType == 4)
                    {
                        UInt32 tmp = BitConverter.ToUInt32(buffer, 0);
                        this.HexValue = "0x" + tmp.ToString("X");
                    }
                    else
                    {
                        // Any DataType outside 0–5, such as -1 from an empty selection, is forced
                        // to INT32 so that the shown value and the selected type agree.
                        this.DataType = 5;
                        Int32 tmp = BitConverter.ToInt32(buffer, 0);
                        this.HexValue = "0x" + tmp.ToString("X");
                    }

                    // Status shows the text "成功" (success) on success, or the response's error
                    // message otherwise.
                    this.Status = response.Success ? "成功" : response.GetErrorMessage();
                }
            }
            catch (Exception ex)
            {
                // Catches parse overflows of the index text and any exception thrown by the device
                // calls.
                Operation.ShowError("错误", ex.Message);
            }
        }

        /// <summary>
        /// 向指定的对象字典写入数值
        /// </summary>
        public void Write()
        {
            try
            {
                if (this.SelectedSlave == null)
                {
                    return;
                }

                int id = this.SelectedSlave.Number;
                EtherCATDevice device = this.deviceManager.SelectDevice(id);

                if (device == null)
                {
                    return;
                }

                if (SlaveStatusManager.Default.IsSlaveOnline(this.SelectedSlave.Number) == false)
                {
                    Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                    return;
                }

                // An invalid index stops the write silently. No warning is shown here, unlike for
                // an offline slave.
                if (!this.ValidateIndex())
                {
                    return;
                }

                // Only HexValue is written. A decimal entry reaches the slave through
                // OnDecValueChanged, which has already converted it into HexValue. The && means
                // RefreshBuffer runs only after the format check passes. A false result from
                // RefreshBuffer leaves the buffer as it was and sends nothing.
                if (this.ValidateHexValue() && this.RefreshBuffer(this.DataType))
                {
                    ushort index = ushort.Parse(StripHexPrefix(this.Index), System.Globalization.NumberStyles.HexNumber);
                    byte subindex = byte.Parse(StripHexPrefix(this.SubIndex), System.Globalization.NumberStyles.HexNumber);

                    // The byte count follows the type width: 1 for types 0–1, 2 for types 2–3, 4
                    // for types 4–5. A DataType outside 0–5 leaves it at 0.
                    int count = 0;
                    if (DataType == 0)
                    {
                        count = 1;
                    }

                    if (DataType == 1)
                    {
                        count = 1;
                    }

                    if (DataType == 2)
                    {
                        count = 2;
                    }

                    if (DataType == 3)
                    {
                        count = 2;
                    }

                    if (DataType == 4)
                    {
                        count = 4;
                    }

                    if (DataType == 5)
                    {
                        count = 4;
                    }

                    // Sends the first count bytes of the buffer, which RefreshBuffer has just
                    // filled low byte first.
                    SdoResponse response = device.WriteEx(index, subindex, buffer, count);

                    // Unlike Read, Status comes from GetErrorMessage whatever the value of
                    // Success.
                    this.Status = response.GetErrorMessage();
                }
            }
            catch (Exception ex)
            {
                Operation.ShowError("错误", ex.Message);
            }
        }

        /// <summary>
        /// 保存参数到FROM
        /// </summary>
        public void Save()
        {
            // Uses the same selection, device and online checks as Read. There is no try/catch
            // here, so an exception from these calls or from the save reaches the caller.
            if (this.SelectedSlave == null)
            {
                return;
            }

            int id = this.SelectedSlave.Number;
            EtherCATDevice device = this.deviceManager.SelectDevice(id);
            if (device == null)
            {
                return;
            }

            if (SlaveStatusManager.Default.IsSlaveOnline(id) == false)
            {
                Operation.ShowWarning("EtherCAT调试软件", "从站连接异常。请检查从站连接，");
                return;
            }

            Operation.SaveParameterWithProgress(device);
        }

        /// <summary>
        /// 验证索引是否合格
        /// </summary>
        /// <returns></returns>
        private bool ValidateIndex()
        {
            // Both the index and the subindex are required. Either one being null or empty fails
            // validation.
            if (string.IsNullOrEmpty(this.Index) || string.IsNullOrEmpty(this.SubIndex))
            {
                return false;
            }

            // Accepts an optional 0x or 0X prefix followed by at least one hex digit, so "0x"
            // alone fails. There is no length limit, so the range is checked only when the text is
            // parsed into ushort or byte.
            Regex reg = new Regex("^(0X|0x)?[0-9A-Fa-f]+$");
            if (!reg.IsMatch(Index))
            {
                return false;
            }

            if (!reg.IsMatch(SubIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// HexNumber does not accept the 0x prefix that ValidateIndex allows, so it is stripped
        /// before parsing.
        /// </summary>
        private static string StripHexPrefix(string text)
        {
            // For example, "0x1A" becomes "1A", while "1A" and "x1A" are returned unchanged.
            return text.StartsWith("0x") || text.StartsWith("0X") ? text.Substring(2) : text;
        }

        /// <summary>
        /// 验证16进制的数据格式
        /// </summary>
        /// <returns></returns>
        private bool ValidateHexValue()
        {
            if (string.IsNullOrEmpty(this.HexValue))
            {
                return false;
            }

            // Unlike the index pattern this one uses *, so "0x" alone passes. Its stripped text ""
            // then fails TryParse: OnHexValueChanged changes nothing, and RefreshBuffer warns that
            // the input is out of range.
            Regex reg = new Regex("^(0X|0x)?[0-9A-Fa-f]*$");
            if (!reg.IsMatch(this.HexValue))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 验证10进制的数据格式
        /// </summary>
        /// <returns></returns>
        private bool ValidateDecValue()
        {
            if (string.IsNullOrEmpty(this.DecValue))
            {
                return false;
            }

            // Allows an optional sign followed by any number of digits. This means "-" alone
            // passes, then fails TryParse, and HexValue is left unchanged.
            Regex reg = new Regex(@"^[+-]?[0-9]*$");
            if (!reg.IsMatch(this.DecValue))
            {
                return false;
            }

            return true;
        }

        //16进制数值域修改的响应
        public void OnHexValueChanged()
        {
            // An empty field is left as typed rather than treated as zero. The enableUpdate check
            // stops this handler when OnDecValueChanged is the one assigning HexValue.
            if (string.IsNullOrEmpty(this.HexValue) || !this.enableUpdate)
            {
                return;
            }
            
            if (!ValidateHexValue())
            {
                // After the warning, the field is put back to the buffer's value. That assignment
                // runs this handler again with valid text, so DecValue is brought into step as
                // well.
                Operation.ShowWarning("EtherCAT调试软件", "输入数据格式错误");
                this.RefreshHexValue(this.DataType);
                return;
            }
            
            switch (this.DataType)
            {
                case 0:
                    // A value too wide for the type, such as "1FF" for UINT8, fails TryParse.
                    // DecValue then keeps its old value, and no warning appears until Write calls
                    // RefreshBuffer.
                    if (byte.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var byteTmp))
                    {
                        this.enableUpdate = false;
                        this.DecValue = byteTmp.ToString();
                        this.enableUpdate = true;
                    }
                    break;

                case 1:
                    // The hex text is read as two's complement of the type's width, so "FF" gives
                    // -1 and "80" gives -128. For INT16 and INT32 the same holds with 4 and 8
                    // digits.
                    if (sbyte.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var sbyteTmp))
                    {
                        this.enableUpdate = false;
                        this.DecValue = sbyteTmp.ToString();
                        this.enableUpdate = true;
                    }
                    break;

                case 2:
                    if (ushort.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var ushortTmp))
                    {
                        this.enableUpdate = false;
                        this.DecValue = ushortTmp.ToString();
                        this.enableUpdate = true;
                    }
                    break;

                case 3:
                    if (Int16.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var short16Tmp))
                    {
                        this.enableUpdate = false;
                        this.DecValue = short16Tmp.ToString();
                        this.enableUpdate = true;
                    }
                    break;

                case 4:
                    if (uint.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var uintTmp))
                    {
                        this.enableUpdate = false;
                        this.DecValue = uintTmp.ToString();
                        this.enableUpdate = true;
                    }
                    break;

                case 5:
                    if (int.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var int32Tmp))
                    {
                        this.enableUpdate = false;
                        this.DecValue = int32Tmp.ToString();
                        this.enableUpdate = true;
                    }
                    break;
            }
        }

        //根据数据类型，刷新16进制数值
        private void RefreshHexValue(int dataType)
        {
            // Renders the buffer at the given width. Negative signed values appear in two's
            // complement, for example INT8 -1 as "0xFF". A dataType outside 0–5 leaves HexValue
            // unchanged.
            switch (dataType)
            {
                case 0:
                    this.HexValue = string.Format("0x{0:X}", buffer[0]);
                    break;

                case 1:
                    this.HexValue = string.Format("0x{0:X}", (sbyte)buffer[0]);
                    break;

                case 2:
                    this.HexValue = string.Format("0x{0:X}", BitConverter.ToUInt16(buffer, 0));
                    break;

                case 3:
                    this.HexValue = string.Format("0x{0:X}", BitConverter.ToInt16(buffer, 0));
                    break;

                case 4:
                    this.HexValue = string.Format("0x{0:X}", BitConverter.ToUInt32(buffer, 0));
                    break;

                case 5:
                    this.HexValue = string.Format("0x{0:X}", BitConverter.ToInt32(buffer, 0));
                    break;
            }
        }

        //10进制数值域修改的响应
        public void OnDecValueChanged()
        {
            // This mirrors OnHexValueChanged, going from decimal to hex. The enableUpdate check
            // stops it when OnHexValueChanged is the one assigning DecValue.
            if (string.IsNullOrEmpty(this.DecValue) || !this.enableUpdate)
            {
                return;
            }
            
            if (!ValidateDecValue())
            {
                Operation.ShowWarning("EtherCAT调试软件", "输入数据格式错误");
                this.RefreshDecValue(this.DataType);
                return;
            }

            switch (this.DataType)
            {
                case 0:
                    // Uses the default integer style, so a leading sign is accepted. An
                    // out-of-range value such as "256" for UINT8 or "-1" for UINT16 fails, and
                    // HexValue keeps its old value.
                    if (byte.TryParse(this.DecValue, out var byteTmp))
                    {
                        this.enableUpdate = false;
                        this.HexValue = string.Format("0x{0:X}", byteTmp);
                        this.enableUpdate = true;
                    }
                    break;

                case 1:
                    if (sbyte.TryParse(this.DecValue, out var sbyteTmp))
                    {
                        this.enableUpdate = false;
                        // Hex formatting of a negative value gives two's complement, so -1 shows
                        // as "0xFF". OnHexValueChanged would parse that back to -1, but it is
                        // suppressed here.
                        this.HexValue = string.Format("0x{0:X}", sbyteTmp);
                        this.enableUpdate = true;
                    }
                    break;

                case 2:
                    if (ushort.TryParse(this.DecValue, out var ushortTmp))
                    {
                        this.enableUpdate = false;
                        this.HexValue = string.Format("0x{0:X}", ushortTmp);
                        this.enableUpdate = true;
                    }
                    break;

                case 3:
                    if (Int16.TryParse(this.DecValue, out var short16Tmp))
                    {
                        this.enableUpdate = false;
                        this.HexValue = string.Format("0x{0:X}", short16Tmp);
                        this.enableUpdate = true;
                    }
                    break;

                case 4:
                    if (uint.TryParse(this.DecValue, out var uintTmp))
                    {
                        this.enableUpdate = false;
                        this.HexValue = string.Format("0x{0:X}", uintTmp);
                        this.enableUpdate = true;
                    }
                    break;

                case 5:
                    if (int.TryParse(this.DecValue, out var int32Tmp))
                    {
                        this.enableUpdate = false;
                        this.HexValue = string.Format("0x{0:X}", int32Tmp);
                        this.enableUpdate = true;
                    }
                    break;
            }
        }

        //根据数据类型，刷新10进制数值
        private void RefreshDecValue(int dataType)
        {
            // Restores DecValue from the buffer at the given width, for example bytes FF FF 00 00
            // as INT16 give "-1". A dataType outside 0–5 leaves DecValue unchanged.
            switch (dataType)
            {
                case 0:
                    this.DecValue = buffer[0].ToString();
                    break;

                case 1:
                    this.DecValue = ((sbyte)buffer[0]).ToString();
                    break;

                case 2:
                    this.DecValue = BitConverter.ToUInt16(buffer, 0).ToString();
                    break;

                case 3:
                    this.DecValue = BitConverter.ToInt16(buffer, 0).ToString();
                    break;

                case 4:
                    this.DecValue = BitConverter.ToUInt32(buffer, 0).ToString();
                    break;

                case 5:
                    this.DecValue = BitConverter.ToInt32(buffer, 0).ToString();
                    break;
            }
        }

        /// <summary>
        /// Reads the same buffer again at the new width without contacting the slave. For example,
        /// bytes FF FF 00 00 show as 255 for UINT8, -1 for INT16 and 65535 for UINT32. enableUpdate
        /// stays set, so the HexValue assignment also updates DecValue through its handler, and the
        /// next line then sets DecValue to the same text.
        /// </summary>
        public void OnDataTypeChanged()
        {
            if (this.DataType == 0)
            {
                byte tmp = buffer[0];
                this.HexValue = "0x" + tmp.ToString("X");
                this.DecValue = tmp.ToString("D");
            }
            else if (this.DataType == 1)
            {
                sbyte tmp = (sbyte)buffer[0];
                this.HexValue = "0x" + tmp.ToString("X");
                this.DecValue = tmp.ToString("D");
            }
            else if (this.DataType == 2)
            {
                ushort tmp = BitConverter.ToUInt16(buffer, 0);
                this.HexValue = "0x" + tmp.ToString("X");
                this.DecValue = tmp.ToString("D");
            }
            else if (this.DataType == 3)
            {
                Int16 tmp = BitConverter.ToInt16(buffer, 0);
                this.HexValue = "0x" + tmp.ToString("X");
                this.DecValue = tmp.ToString("D");
            }
            else if (this.DataType == 4)
            {
                UInt32 tmp = BitConverter.ToUInt32(buffer, 0);
                this.HexValue = "0x" + tmp.ToString("X");
                this.DecValue = tmp.ToString("D");
            }
            else
            {
                // As in Read, any DataType outside 0–5 falls back to INT32.
                this.DataType = 5;
                Int32 tmp = BitConverter.ToInt32(buffer, 0);
                this.HexValue = "0x" + tmp.ToString("X");
                this.DecValue = tmp.ToString("D");
            }
        }

        /// <summary>
        /// Encodes HexValue into the buffer at the given width, low byte first, and returns false
        /// after a warning if the text does not fit that type. The buffer is cleared and filled
        /// only when parsing succeeds, so on failure it keeps its previous value.
        /// </summary>
        private bool RefreshBuffer(int dataType)
        {
            // A dataType outside 0–5 matches no case and returns true with the buffer untouched.
            // Write then sends 0 bytes.
            bool result = true;
            switch (dataType)
            {
                case 0:
                    if (byte.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var byteTmp))
                    {
                        // Clearing ensures the bytes above the type's width are zero, so a later
                        // OnDataTypeChanged to a wider type does not pick up leftover data.
                        Array.Clear(this.buffer, 0, this.buffer.Length);
                        this.buffer[0] = byteTmp;
                    }
                    else
                    {
                        Operation.ShowWarning("EtherCAT调试软件", "输入数据超出范围");
                        result = false;
                    }
                    break;

                case 1:
                    if (sbyte.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var sbyteTmp))
                    {
                        Array.Clear(this.buffer, 0, this.buffer.Length);
                        this.buffer[0] = (byte)sbyteTmp;
                    }
                    else
                    {
                        Operation.ShowWarning("EtherCAT调试软件", "输入数据超出范围");
                        result = false;
                    }
                    break;

                case 2:
                    if (ushort.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var ushortTmp))
                    {
                        Array.Clear(this.buffer, 0, this.buffer.Length);
                        this.buffer[0] = (byte)ushortTmp;
                        this.buffer[1] = (byte)(ushortTmp >> 8);
                    }
                    else
                    {
                        Operation.ShowWarning("EtherCAT调试软件", "输入数据超出范围");
                        result = false;
                    }
                    break;

                case 3:
                    if (Int16.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var short16Tmp))
                    {
                        Array.Clear(this.buffer, 0, this.buffer.Length);
                        // For example, "FFFE" parses to -2. Its low byte is FE, and the shift
                        // (done as int, so the sign is kept) then truncates to FF, giving FE FF 00
                        // 00.
                        this.buffer[0] = (byte)short16Tmp;
                        this.buffer[1] = (byte)(short16Tmp >> 8);
                    }
                    else
                    {
                        Operation.ShowWarning("EtherCAT调试软件", "输入数据超出范围");
                        result = false;
                    }
                    break;

                case 4:
                    if (uint.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var uintTmp))
                    {
                        Array.Clear(this.buffer, 0, this.buffer.Length);
                        // For example, "12345678" is stored as 78 56 34 12.
                        this.buffer[0] = (byte)uintTmp;
                        this.buffer[1] = (byte)(uintTmp >> 8);
                        this.buffer[2] = (byte)(uintTmp >> 16);
                        this.buffer[3] = (byte)(uintTmp >> 24);
                    }
                    else
                    {
                        Operation.ShowWarning("EtherCAT调试软件", "输入数据超出范围");
                        result = false;
                    }
                    break;

                case 5:
                    if (int.TryParse(StripHexPrefix(this.HexValue), System.Globalization.NumberStyles.HexNumber, null, out var int32Tmp))
                    {
                        Array.Clear(this.buffer, 0, this.buffer.Length);
                        this.buffer[0] = (byte)int32Tmp;
                        this.buffer[1] = (byte)(int32Tmp >> 8);
                        this.buffer[2] = (byte)(int32Tmp >> 16);
                        this.buffer[3] = (byte)(int32Tmp >> 24);
                    }
                    else
                    {
                        Operation.ShowWarning("EtherCAT调试软件", "输入数据超出范围");
                        result = false;
                    }
                    break;
            }
            return result;
        }
    }
}
