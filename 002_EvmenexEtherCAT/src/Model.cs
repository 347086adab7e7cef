/*
 * Converts object-dictionary values between text, raw bytes and ints, choosing the encoding from
 * the DataType string (SINT, USINT or BOOL, INT, UINT, DINT, UDINT, STRING). The SlaveObject
 * methods work on a byte buffer the caller passes in, such as the one handed to UploadObjectEx and
 * DownloadObjectEx, while the ObjectItem methods read and write item.Value. Values are written low
 * byte first and read back with BitConverter, so the two agree on a little-endian host. Text is
 * parsed in base 10 or base 16, and base 16 is used only for NumberStyles.HexNumber. Unlisted
 * types throw NotImplementedException in most methods, while GetValueBool, SetValueBool and
 * SetValueInt skip them and GetUserValueType maps them to Int.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT
{
    public static class Model
    {
        public static SdoResponse UploadObjectEx(this SlaveObject item, int slaveNumber, byte[] buffer)
        {
            // Passes item.Index, item.SubIndex and buffer to Operation.SdoReadEx, discards its out
            // argument and returns the SdoResponse as it comes.
            return Operation.SdoReadEx(slaveNumber, item.Index, item.SubIndex, buffer, out _);
        }
        public static SdoResponse DownloadObjectEx(this SlaveObject item, int slaveNumber, byte[] buffer)
        {
            // The full buffer.Length is passed as the data size, so the buffer must be sized for
            // the object being written.
            return Operation.SdoWriteEx(slaveNumber, item.Index, item.SubIndex, buffer, buffer.Length);
        }
        /// <summary>
        /// 验证值字符串是否符合类型要求
        /// </summary>
        /// <returns>符合类型要求和数值范围返回true,不符合返回false</returns>
        public static bool ValidateValueString(this SlaveObject item, string value, int fromBase)
        {
            // The value is parsed in fromBase, but the limits are parsed in the base set by
            // item.NumberStyle, so the two bases can differ. In base 16, Convert reads a limit as
            // the bit pattern of the narrow type, so "FF" as SINT is -1. A base-16 value of a
            // signed type that fits the type's width is read the same way, as GetValueString
            // prints it. Text that does not parse throws instead of returning false. STRING and
            // unknown types throw NotImplementedException.
            bool result = false;
            // Only NumberStyles.HexNumber selects base 16 for the limits; every other style reads
            // them in base 10.
            int _base = item.NumberStyle == NumberStyles.HexNumber ? 16 : 10;
            switch (item.DataType)
            {
                case "SINT":
                    {
                        long sb = Convert.ToInt64(value, fromBase);
                        if (fromBase == 16 && sb <= byte.MaxValue) sb = (sbyte)sb;
                        sbyte max = Convert.ToSByte(item.Maximum, _base);
                        sbyte min = Convert.ToSByte(item.Minimum, _base);
                        // The bounds are inclusive. With limits -10 and 10, the hex text "F6"
                        // parses to 246, becomes -10 after the cast above, and passes.
                        result = !(sb < min || sb > max);
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        // Unsigned types get no sign reinterpretation and the text stays a long,
                        // so in base 10 "-1" or "300" falls outside a byte range and fails rather
                        // than wrapping. A limit that does not fit a byte makes Convert throw.
                        long ub = Convert.ToInt64(value, fromBase);
                        byte max = Convert.ToByte(item.Maximum, _base);
                        byte min = Convert.ToByte(item.Minimum, _base);
                        result = !(ub < min || ub > max);
                    }
                    break;
                case "INT":
                    {
                        long sw = Convert.ToInt64(value, fromBase);
                        if (fromBase == 16 && sw <= ushort.MaxValue) sw = (short)sw;
                        short max = Convert.ToInt16(item.Maximum, _base);
                        short min = Convert.ToInt16(item.Minimum, _base);
                        result = !(sw < min || sw > max);
                    }
                    break;
                case "UINT":
                    {
                        long uw = Convert.ToInt64(value, fromBase);
                        ushort max = Convert.ToUInt16(item.Maximum, _base);
                        ushort min = Convert.ToUInt16(item.Minimum, _base);
                        result = !(uw < min || uw > max);
                    }
                    break;
                case "DINT":
                    {
                        long sd = Convert.ToInt64(value, fromBase);
                        if (fromBase == 16 && sd <= uint.MaxValue) sd = (int)sd;
                        int max = Convert.ToInt32(item.Maximum, _base);
                        int min = Convert.ToInt32(item.Minimum, _base);
                        result = !(sd < min || sd > max);
                    }
                    break;
                case "UDINT":
                    {
                        // The value stays a long and the uint limits widen to long for the
                        // comparison, so a decimal value above 4294967295 is rejected instead of
                        // wrapping.
                        long ud = Convert.ToInt64(value, fromBase);
                        uint max = Convert.ToUInt32(item.Maximum, _base);
                        uint min = Convert.ToUInt32(item.Minimum, _base);
                        result = !(ud < min || ud > max);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            // An out-of-range result shows a modal MessageBox naming the item before false is
            // returned.
            if (!result)
            {
                MessageBox.Show(string.Format("{0}设置值超出参数范围", item.Name));
            }
            return result;
        }
        /// <summary>
        /// Parses value in base 10 and compares it with item.Value decoded for the type. STRING has
        /// no case and throws, and text that is unparsable or out of range for the type throws from
        /// Convert.
        /// </summary>
        public static bool CompareValueString(this ObjectItem item, string value)
        {
            bool result = false;
            switch (item.DataType)
            {
                case "SINT":
                    {
                        // The byte is cast to sbyte, so the text "-1" matches a stored 0xFF.
                        result = Convert.ToSByte(value) == (sbyte)item.Value[0];
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        result = Convert.ToByte(value) == item.Value[0];
                    }
                    break;
                case "INT":
                    {
                        short sw = Convert.ToInt16(value);
                        // BitConverter reads in host byte order, which matches the low-byte-first
                        // layout that SetValueString writes on a little-endian machine.
                        short memValue = BitConverter.ToInt16(item.Value, 0);
                        result = sw == memValue;
                    }
                    break;
                case "UINT":
                    {
                        ushort uw = Convert.ToUInt16(value);
                        ushort memValue = BitConverter.ToUInt16(item.Value, 0);
                        result = uw == memValue;
                    }
                    break;
                case "DINT":
                    {
                        int sd = Convert.ToInt32(value);
                        int memValue = BitConverter.ToInt32(item.Value, 0);
                        result = sd == memValue;
                    }
                    break;
                case "UDINT":
                    {
                        uint ud = Convert.ToUInt32(value);
                        uint memValue = BitConverter.ToUInt32(item.Value, 0);
                        result = ud == memValue;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            return result;
        }
        public static bool CompareValueString(this SlaveObject item, string value, byte[] buffer, int fromBase)
        {
            bool result = false;
            // Null or empty text never matches and is not parsed.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            switch (item.DataType)
            {
                case "SINT":
                    {
                        // In base 16, Convert reads "FF" as the sbyte -1, so hex text of the
                        // stored bit pattern matches. The same holds for "FFFF" with INT and
                        // "FFFFFFFF" with DINT.
                        result = Convert.ToSByte(value, fromBase) == (sbyte)buffer[0];
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        result = Convert.ToByte(value, fromBase) == buffer[0];
                    }
                    break;
                case "INT":
                    {
                        short sw = Convert.ToInt16(value, fromBase);
                        short memValue = BitConverter.ToInt16(buffer, 0);
                        result = sw == memValue;
                    }
                    break;
                case "UINT":
                    {
                        ushort uw = Convert.ToUInt16(value, fromBase);
                        ushort memValue = BitConverter.ToUInt16(buffer, 0);
                        result = uw == memValue;
                    }
                    break;
                case "DINT":
                    {
                        int sd = Convert.ToInt32(value, fromBase);
                        int memValue = BitConverter.ToInt32(buffer, 0);
                        result = sd == memValue;
                    }
                    break;
                case "UDINT":
                    {
                        uint ud = Convert.ToUInt32(value, fromBase);
                        uint memValue = BitConverter.ToUInt32(buffer, 0);
                        result = ud == memValue;
                    }
                    break;
                case "STRING":
                    {
                        string strValue = value;
                        // Only the shorter of the two lengths is compared, char against byte code,
                        // so this is a prefix match: "AB" matches a buffer holding "ABC". An empty
                        // text or buffer leaves result false.
                        int length = Math.Min(strValue.Length, buffer.Length);
                        for (int i = 0; i < length; ++i)
                        {
                            result = strValue[i] == buffer[i];
                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            return result;
        }
        /// <summary>
        /// 获取参数的字符串值
        /// </summary>
        public static string GetValueString(this ObjectItem item)
        {
            byte[] buffer = item.Value;
            string type = item.DataType;
            string ret = string.Empty;
            if (buffer == null)
            {
                // A null Value returns an empty string before the type is checked, so even an
                // unknown type does not throw in that case.
                return string.Empty;
            }
            switch (type)
            {
                case "SINT":
                    {
                        // Output is always decimal. SINT shows the byte as signed, so 0xFF prints
                        // "-1".
                        ret = ((sbyte)buffer[0]).ToString();
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        ret = buffer[0].ToString();
                    }
                    break;
                case "INT":
                    {
                        short sw = BitConverter.ToInt16(buffer, 0);
                        ret = sw.ToString();
                    }
                    break;
                case "UINT":
                    {
                        ushort uw = BitConverter.ToUInt16(buffer, 0);
                        ret = uw.ToString();
                    }
                    break;
                case "DINT":
                    {
                        var sd = BitConverter.ToInt32(buffer, 0);
                        ret = sd.ToString();
                    }
                    break;
                case "UDINT":
                    {
                        var ud = BitConverter.ToUInt32(buffer, 0);
                        ret = ud.ToString();
                    }
                    break;
                case "STRING":
                    {
                        int i;
                        for (i = 0; i < buffer.Length; ++i)
                        {
                            if (buffer[i] == 0)
                                break;
                        }
                        // The text ends at the first zero byte or at the end of the buffer; the
                        // bytes 41 42 00 43 give "AB".
                        ret = ASCIIEncoding.ASCII.GetString(buffer, 0, i);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            return ret;
        }
        /// <summary>
        /// 获取参数的字符串值
        /// </summary>
        public static string GetValueString(this SlaveObject item, byte[] buffer, NumberStyles numberStyle = NumberStyles.Number)
        {
            string type = item.DataType;
            string ret = string.Empty;
            // In hex mode the X format prints signed values as the bit pattern of the type's
            // width, so SINT -1 gives "0xFF" and INT -1 gives "0xFFFF".
            string format = numberStyle == NumberStyles.HexNumber ? "0x{0:X}" : "{0}";
            // Multi-byte types are first copied into this zeroed 4-byte array, so BitConverter
            // never reads past a short buffer. A 2-byte buffer read as DINT gets zero upper bytes,
            // and a buffer longer than 4 bytes makes CopyTo throw.
            byte[] buf = new byte[4];
            if (buffer == null)
            {
                return string.Empty;
            }
            switch (type)
            {
                case "SINT":
                    {
                        // SINT and USINT read buffer[0] directly, so an empty buffer throws here.
                        ret = string.Format(format, (sbyte)buffer[0]);
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        ret = string.Format(format, buffer[0]);
                    }
                    break;
                case "INT":
                    {
                        buffer.CopyTo(buf, 0);
                        short sw = BitConverter.ToInt16(buf, 0);
                        ret = string.Format(format, sw);
                    }
                    break;
                case "UINT":
                    {
                        buffer.CopyTo(buf, 0);
                        ushort uw = BitConverter.ToUInt16(buf, 0);
                        ret = string.Format(format, uw);
                    }
                    break;
                case "DINT":
                    {
                        buffer.CopyTo(buf, 0);
                        var sd = BitConverter.ToInt32(buf, 0);
                        ret = string.Format(format, sd);
                    }
                    break;
                case "UDINT":
                    {
                        buffer.CopyTo(buf, 0);
                        var ud = BitConverter.ToUInt32(buf, 0);
                        ret = string.Format(format, ud);
                    }
                    break;
                case "STRING":
                    {
                        int i;
                        for (i = 0; i < buffer.Length; ++i)
                        {
                            if (buffer[i] == 0)
                                break;
                        }
                        // This uses the same zero-terminated reading as the ObjectItem overload;
                        // numberStyle has no effect on strings.
                        ret = ASCIIEncoding.ASCII.GetString(buffer, 0, i);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            return ret;
        }
        /// <summary>
        /// 设置参数的值
        /// </summary>
        public static void SetValueString(this ObjectItem item, string value)
        {
            // Parses value in base 10 and writes it low byte first into the existing item.Value
            // array, so Value must already be at least the type's size. Text out of range for the
            // type throws OverflowException before any byte changes.
            switch (item.DataType)
            {
                case "SINT":
                    {
                        // The signed result is stored as its bit pattern, so "-1" writes 0xFF.
                        item.Value[0] = (byte)Convert.ToSByte(value);
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        item.Value[0] = Convert.ToByte(value);                        
                    }
                    break;
                case "INT":
                    {
                        short sw = Convert.ToInt16(value);
                        item.Value[0] = (byte)(sw & 0xFF);
                        item.Value[1] = (byte)((sw >> 8) & 0xFF);
                    }
                    break;
                case "UINT":
                    {
                        ushort uw = Convert.ToUInt16(value);
                        item.Value[0] = (byte)(uw & 0xFF);
                        item.Value[1] = (byte)((uw >> 8) & 0xFF);
                    }
                    break;
                case "DINT":
                    {
                        int sd = Convert.ToInt32(value);
                        // For 0x12345678 the bytes become 78 56 34 12.
                        item.Value[0] = (byte)(sd & 0xFF);
                        item.Value[1] = (byte)((sd >> 8) & 0xFF);
                        item.Value[2] = (byte)((sd >> 16) & 0xFF);
                        item.Value[3] = (byte)((sd >> 24) & 0xFF);
                    }
                    break;
                case "UDINT":
                    {
                        uint ud = Convert.ToUInt32(value);
                        item.Value[0] = (byte)(ud & 0xFFu);
                        item.Value[1] = (byte)((ud >> 8) & 0xFFu);
                        item.Value[2] = (byte)((ud >> 16) & 0xFFu);
                        item.Value[3] = (byte)((ud >> 24) & 0xFFu);
                    }
                    break;
                case "STRING":
                    {
                        // Unlike the numeric cases, which write in place, STRING replaces the
                        // array with a new one sized to the text and without a terminating zero.
                        item.Value = ASCIIEncoding.ASCII.GetBytes(value);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// 设置参数的值
        /// </summary>
        public static void SetValueString(this SlaveObject item, string value, byte[] buffer, NumberStyles style)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty text leaves buffer unchanged.
                return;
            }
            // In base 16, Convert takes the two's-complement pattern, so "FFFF" as INT parses to
            // -1 and is stored as FF FF.
            int fromBase = style == NumberStyles.HexNumber ? 16 : 10;
            switch (item.DataType)
            {
                case "SINT":
                    {
                        buffer[0] = (byte)Convert.ToSByte(value, fromBase);
                    }
                    break;
                case "BOOL":
                case "USINT":
                    {
                        buffer[0] = Convert.ToByte(value, fromBase);
                    }
                    break;
                case "INT":
                    {
                        short sw = Convert.ToInt16(value, fromBase);
                        buffer[0] = (byte)(sw & 0xFF);
                        buffer[1] = (byte)((sw >> 8) & 0xFF);
                    }
                    break;
                case "UINT":
                    {
                        ushort uw = Convert.ToUInt16(value, fromBase);
                        buffer[0] = (byte)(uw & 0xFF);
                        buffer[1] = (byte)((uw >> 8) & 0xFF);
                    }
                    break;
                case "DINT":
                    {
                        int sd = Convert.ToInt32(value, fromBase);
                        buffer[0] = (byte)(sd & 0xFF);
                        buffer[1] = (byte)((sd >> 8) & 0xFF);
                        buffer[2] = (byte)((sd >> 16) & 0xFF);
                        buffer[3] = (byte)((sd >> 24) & 0xFF);
                    }
                    break;
                case "UDINT":
                    {
                        uint ud = Convert.ToUInt32(value, fromBase);
                        buffer[0] = (byte)(ud & 0xFFu);
                        buffer[1] = (byte)((ud >> 8) & 0xFFu);
                        buffer[2] = (byte)((ud >> 16) & 0xFFu);
                        buffer[3] = (byte)((ud >> 24) & 0xFFu);
                    }
                    break;
                case "STRING":
                    {
                        byte[] bytes = ASCIIEncoding.ASCII.GetBytes(value);
                        // The buffer is cleared first so that no bytes of a longer earlier string
                        // remain. For an 8-byte buffer, "ABC" leaves 41 42 43 and five zeros. Text
                        // as long as the buffer or longer is cut to fit and has no zero
                        // terminator.
                        Array.Clear(buffer, 0, buffer.Length);
                        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// 设置参数的值
        /// </summary>
        public static void SetValueString(this SlaveObject item, string value, byte[] buffer)
        {
            // Uses the item's own NumberStyle to choose the base.
            SetValueString(item, value, buffer, item.NumberStyle);
        }
        /// <summary>
        /// 验证数值的值
        /// </summary>
        /// <returns>匹配数值类型且在范围中返回true,否则返回false</returns>
        public static bool ValidateValue(this SlaveObject item, string value)
        {
            double d;
            try
            {
                d = Convert.ToDouble(value);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            // The limits are parsed the same way but outside the try, so a limit that does not
            // parse throws. The range check is inclusive at both ends.
            double min = Convert.ToDouble(item.Minimum);
            double max = Convert.ToDouble(item.Maximum);
            return d <= max && d >= min;
        }
        /// <summary>
        /// 获取参数值的Bool值
        /// 当值中对应mask的值为mask时返回true
        /// </summary>
        /// <param name="item">SDO参数</param>
        /// <param name="mask">bit掩码</param>
        /// <returns>当值的bit与mask相等时返回true,否则返回false</returns>
        public static bool GetValueBool(this SlaveObject item, byte[] buffer, UInt64 mask)
        {
            bool ret = false;
            switch (item.DataType)
            {
                case "SINT":
                case "BOOL":
                case "USINT":
                    // Every bit of mask must be set. With mask 0x0C, byte 0x0D gives true and 0x04
                    // gives false. A mask bit above the type's width can never match and gives
                    // false, and mask 0 always gives true.
                    ret = (buffer[0] & mask) == mask;
                    break;
                case "INT":
                case "UINT":
                    // Signed and unsigned types of the same width share a branch because only the
                    // raw bits are tested.
                    ret = (BitConverter.ToUInt16(buffer, 0) & mask) == mask;
                    break;
                case "DINT":
                case "UDINT":
                    ret = (BitConverter.ToUInt32(buffer, 0) & mask) == mask;
                    break;
                // STRING and unknown types return false without reading buffer.
                default:
                    break;
            }
            return ret;
        }
        public static void SetValueBool(this SlaveObject item, byte[] buffer, UInt64 mask, bool value)
        {
            // nmask clears the mask bits, and the OR sets them again when value is true; the
            // result is cut to the type's width and written low byte first. For example, byte 0x0F
            // with mask 0x03 and false becomes 0x0C.
            UInt64 nmask = ~mask;
            switch (item.DataType)
            {
                case "SINT":
                case "BOOL":
                case "USINT":
                    buffer[0] = (byte)((buffer[0] & nmask) | (value ? mask : 0));
                    break;
                case "INT":
                case "UINT":
                    {
                        UInt64 tmp = BitConverter.ToUInt16(buffer, 0);
                        tmp = tmp & nmask | (value ? mask : 0);
                        buffer[0] = (byte)(tmp & 0xFF);
                        buffer[1] = (byte)((tmp >> 8) & 0xFF);
                    }
                    break;
                case "DINT":
                case "UDINT":
                    {
                        UInt64 tmp = BitConverter.ToUInt32(buffer, 0);
                        tmp = tmp & nmask | (value ? mask : 0);
                        buffer[0] = (byte)(tmp & 0xFF);
                        buffer[1] = (byte)((tmp >> 8) & 0xFF);
                        buffer[2] = (byte)((tmp >> 16) & 0xFF);
                        buffer[3] = (byte)((tmp >> 24) & 0xFF);
                    }
                    break;
                // STRING and unknown types leave buffer untouched.
                default:
                    break;
            }
        }
        /// <summary>
        /// 获取参数值的Int值
        /// </summary>
        /// <param name="item">SDO参数</param>
        /// <returns>根据SDO参数数据类型返回正确的数值</returns>
        public static int GetValueInt(this SlaveObject item, byte[] buffer)
        {
            string type = item.DataType;
            int value = 0;
            if (buffer == null)
            {
                // A null buffer returns 0 for any type without checking the type.
                return value;
            }
            switch (type)
            {
                case "SINT":
                    value = (sbyte)buffer[0];
                    break;
                case "BOOL":
                case "USINT":
                    value = buffer[0];
                    break;
                case "INT":
                    value = BitConverter.ToInt16(buffer, 0);
                    break;
                case "UINT":
                    value = BitConverter.ToUInt16(buffer, 0);
                    break;
                case "DINT":
                case "UDINT":
                    // In the default unchecked context, UDINT values above int.MaxValue come out
                    // negative, so 0xFFFFFFFF gives -1.
                    value = (int)BitConverter.ToUInt32(buffer, 0);
                    break;
                case "STRING":
                    // STRING returns 0 instead of throwing.
                    break;
                default:
                    throw new NotImplementedException();
            }
            return value;
        }
        /// <summary>
        /// 设置参数值的Int值
        /// </summary>
        public static void SetValueInt(this SlaveObject item, int value, byte[] buffer)
        {
            switch (item.DataType)
            {
                case "SINT":
                case "BOOL":
                case "USINT":
                    // value is cut to the type's width and written low byte first, so 0x12345 as
                    // UINT writes 45 23. STRING and unknown types match no case and leave buffer
                    // unchanged.
                    buffer[0] = (byte)(value & 0xFF);
                    break;
                case "INT":
                case "UINT":
                    buffer[0] = (byte)(value & 0xFF);
                    buffer[1] = (byte)((value >> 8) & 0xFF);
                    break;
                case "DINT":
                case "UDINT":
                    buffer[0] = (byte)(value & 0xFF);
                    buffer[1] = (byte)((value >> 8) & 0xFF);
                    buffer[2] = (byte)((value >> 16) & 0xFF);
                    buffer[3] = (byte)((value >> 24) & 0xFF);
                    break;
            }
        }
        /// <summary>
        /// 获取指定Index在当前列表的索引值
        /// </summary>
        public static int GetIndex(this List<UserParameter> list, SlaveIndex index)
        {
            // Matches by reference, so an equal but separate SlaveIndex instance is not found and
            // FindIndex returns -1.
            return list.FindIndex(item => object.ReferenceEquals(item.Index, index));
        }
        public static UserValueType GetUserValueType(this SlaveObject obj)
        {
            var dataType = obj.DataType;
            // BOOL has no case and, like any unknown type, stays at the Int default.
            var ret = UserValueType.Int;
            switch (dataType)
            {
                case "SINT": ret = UserValueType.SByte; break;
                case "USINT": ret = UserValueType.Byte; break;
                case "INT": ret = UserValueType.Short; break;
                case "UINT": ret = UserValueType.UShort; break;
                case "DINT": ret = UserValueType.Int; break;
                case "UDINT": ret = UserValueType.Uint; break;
                case "STRING": ret = UserValueType.String; break;
            }
            return ret;
        }
    }
}
