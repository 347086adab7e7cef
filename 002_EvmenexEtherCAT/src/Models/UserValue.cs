/*
 * Tagged value that boxes a string, a double, a bool or one of six integer types, and records
 * which one in a UserValueType tag set by the matching constructor. Typed accessors unbox the
 * stored object directly. The ToXxx methods switch on the tag and convert to the requested width,
 * and they parse strings through TryParse. TryParse accepts decimal text or hex with a 0x or 0X
 * prefix. A default instance holds a null object, which ToString turns into an empty string.
 */
using System;
using System.Globalization;

namespace Evmenex.EtherCAT.Models
{
    public struct UserValue
    {
        /// <summary>
        /// Overload resolution picks the tag from the argument's static type: new UserValue(5) is
        /// tagged Int, so a Byte tag needs new UserValue((byte)5).
        /// </summary>
        public UserValue(string value)
        {
            _value = value;
            _valueType = UserValueType.String;
        }

        public UserValue(double value)
        {
            _value = value;
            _valueType = UserValueType.Double;
        }

        public UserValue(bool value)
        {
            _value = value;
            _valueType = UserValueType.Bool;
        }

        public UserValue(Byte value)
        {
            _value = value;
            _valueType = UserValueType.Byte;
        }

        public UserValue(SByte value)
        {
            _value = value;
            _valueType = UserValueType.SByte;
        }

        public UserValue(UInt16 value)
        {
            _value = value;
            _valueType = UserValueType.UShort;
        }

        public UserValue(Int16 value)
        {
            _value = value;
            _valueType = UserValueType.Short;
        }

        public UserValue(UInt32 value)
        {
            _value = value;
            _valueType = UserValueType.Uint;
        }

        public UserValue(Int32 value)
        {
            _value = value;
            _valueType = UserValueType.Int;
        }

        /// <summary>
        /// Both fields are readonly and set together by each constructor, so the tag matches the
        /// boxed type in every constructed instance.
        /// </summary>
        readonly UserValueType _valueType;

        readonly object _value;

        /// <summary>
        /// Each accessor unboxes to its exact type and throws InvalidCastException on any other
        /// tag. For example, new UserValue(5).Double fails because a boxed int can't unbox as
        /// double. Check ValueType first or use the ToXxx methods.
        /// </summary>
        public string Str => (string)_value;

        public double Double => (double)_value;

        public bool Boolean => (bool)_value;

        public byte UnsignedByte => (byte)_value;

        /// <summary>
        /// Byte returns the sbyte and UnsignedByte the byte, matching the SByte and Byte tags.
        /// </summary>
        public sbyte Byte => (sbyte)_value;

        public ushort UnsignedShort => (ushort)_value;

        public short Short => (short)_value;

        public uint UnsignedInteger => (uint)_value;

        public int Integer => (int)_value;

        /// <summary>
        /// Uses the boxed value's own ToString, so doubles format with the current culture; a null
        /// object gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return _value?.ToString() ?? string.Empty;
        }

        public UserValueType ValueType => _valueType;

        /// <summary>
        /// Only a prefix at the very start counts, so " 0x10" takes the decimal path, where the x
        /// makes it fail.
        /// </summary>
        static bool IsHex(string str)
        {
            return str.StartsWith("0x") || str.StartsWith("0X");
        }

        /// <summary>
        /// Convert calls are checked, so an integer tag outside 0 to 255, such as an Int of 300,
        /// throws OverflowException. A Double is cast, which truncates toward zero, so 3.9 gives 3,
        /// and true gives 1. A string that fails to parse gives 0 rather than throwing.
        /// </summary>
        public byte ToByte()
        {
            byte result = 0;
            switch (ValueType)
            {
                case UserValueType.Double:
                    result = (byte)Double;
                    break;
                case UserValueType.Bool:
                    result = Convert.ToByte(Boolean);
                    break;
                case UserValueType.Byte:
                    result = UnsignedByte;
                    break;
                case UserValueType.SByte:
                    result = Convert.ToByte(Byte);
                    break;
                case UserValueType.UShort:
                    result = Convert.ToByte(UnsignedShort);
                    break;
                case UserValueType.Short:
                    result = Convert.ToByte(Short);
                    break;
                case UserValueType.Uint:
                    result = Convert.ToByte(UnsignedInteger);
                    break;
                case UserValueType.Int:
                    result = Convert.ToByte(Integer);
                    break;
                case UserValueType.String:
                    // The parse targets Byte so the returned value carries the Byte tag, which
                    // UnsignedByte can unbox.
                    if (TryParse(Str, UserValueType.Byte, out UserValue value))
                        result = value.UnsignedByte;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same pattern for the range -128 to 127: a Byte of 200 throws OverflowException. The
        /// string branch parses as SByte, and hex is read as two's complement, so "0xFF" gives -1.
        /// </summary>
        public sbyte ToSByte()
        {
            sbyte result = 0;
            switch (ValueType)
            {
                case UserValueType.Double:
                    result = (sbyte)Double;
                    break;
                case UserValueType.Bool:
                    result = Convert.ToSByte(Boolean);
                    break;
                case UserValueType.Byte:
                    result = Convert.ToSByte(UnsignedByte);
                    break;
                case UserValueType.SByte:
                    result = Byte;
                    break;
                case UserValueType.UShort:
                    result = Convert.ToSByte(UnsignedShort);
                    break;
                case UserValueType.Short:
                    result = Convert.ToSByte(Short);
                    break;
                case UserValueType.Uint:
                    result = Convert.ToSByte(UnsignedInteger);
                    break;
                case UserValueType.Int:
                    result = Convert.ToSByte(Integer);
                    break;
                case UserValueType.String:
                    if (TryParse(Str, UserValueType.SByte, out UserValue value))
                        result = value.Byte;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Range -32768 to 32767: a UShort of 40000 or a Uint above 32767 throws OverflowException,
        /// while the string "0x7FFF" gives 32767.
        /// </summary>
        public short ToInt16()
        {
            short result = 0;
            switch (ValueType)
            {
                case UserValueType.Double:
                    result = (short)Double;
                    break;
                case UserValueType.Bool:
                    result = Convert.ToInt16(Boolean);
                    break;
                case UserValueType.Byte:
                    result = Convert.ToInt16(UnsignedByte);
                    break;
                case UserValueType.SByte:
                    result = Convert.ToInt16(Byte);
                    break;
                case UserValueType.UShort:
                    result = Convert.ToInt16(UnsignedShort);
                    break;
                case UserValueType.Short:
                    result = Short;
                    break;
                case UserValueType.Uint:
                    result = Convert.ToInt16(UnsignedInteger);
                    break;
                case UserValueType.Int:
                    result = Convert.ToInt16(Integer);
                    break;
                case UserValueType.String:
                    if (TryParse(Str, UserValueType.Short, out UserValue value))
                        result = value.Short;
                    break;
            }
            return result;
        }

        /// <summary>
        /// A negative SByte, Short or Int, such as a Short of -1, throws OverflowException. The
        /// string "65536" fails the UShort parse and gives 0.
        /// </summary>
        public ushort ToUInt16()
        {
            ushort result = 0;
            switch (ValueType)
            {
                case UserValueType.Double:
                    result = (ushort)Double;
                    break;
                case UserValueType.Bool:
                    result = Convert.ToUInt16(Boolean);
                    break;
                case UserValueType.Byte:
                    result = Convert.ToUInt16(UnsignedByte);
                    break;
                case UserValueType.SByte:
                    result = Convert.ToUInt16(Byte);
                    break;
                case UserValueType.UShort:
                    result = UnsignedShort;
                    break;
                case UserValueType.Short:
                    result = Convert.ToUInt16(Short);
                    break;
                case UserValueType.Uint:
                    result = Convert.ToUInt16(UnsignedInteger);
                    break;
                case UserValueType.Int:
                    result = Convert.ToUInt16(Integer);
                    break;
                case UserValueType.String:
                    if (TryParse(Str, UserValueType.UShort, out UserValue value))
                        result = value.UnsignedShort;
                    break;
            }
            return result;
        }

        /// <summary>
        /// A negative integer tag throws OverflowException and a Uint tag is returned as is. The
        /// string "0xFFFFFFFF" parses to 4294967295.
        /// </summary>
        public uint ToUInt32()
        {
            uint result = 0;
            switch (ValueType)
            {
                case UserValueType.Double:
                    result = (uint)Double;
                    break;
                case UserValueType.Bool:
                    result = Convert.ToUInt32(Boolean);
                    break;
                case UserValueType.Byte:
                    result = Convert.ToUInt32(UnsignedByte);
                    break;
                case UserValueType.SByte:
                    result = Convert.ToUInt32(Byte);
                    break;
                case UserValueType.UShort:
                    result = Convert.ToUInt32(UnsignedShort);
                    break;
                case UserValueType.Short:
                    result = Convert.ToUInt32(Short);
                    break;
                case UserValueType.Uint:
                    result = UnsignedInteger;
                    break;
                case UserValueType.Int:
                    result = Convert.ToUInt32(Integer);
                    break;
                case UserValueType.String:
                    if (TryParse(Str, UserValueType.Uint, out UserValue value))
                        result = value.UnsignedInteger;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Byte, SByte, UShort and Short tags all fit, so here only a Uint can overflow, and
        /// 3000000000 throws OverflowException. A Double of -2.7 truncates to -2.
        /// </summary>
        public int ToInt32()
        {
            int result = 0;
            switch (ValueType)
            {
                case UserValueType.Double:
                    result = (int)Double;
                    break;
                case UserValueType.Bool:
                    result = Convert.ToInt32(Boolean);
                    break;
                case UserValueType.Byte:
                    result = Convert.ToInt32(UnsignedByte);
                    break;
                case UserValueType.SByte:
                    result = Convert.ToInt32(Byte);
                    break;
                case UserValueType.UShort:
                    result = Convert.ToInt32(UnsignedShort);
                    break;
                case UserValueType.Short:
                    result = Convert.ToInt32(Short);
                    break;
                case UserValueType.Uint:
                    result = Convert.ToInt32(UnsignedInteger);
                    break;
                case UserValueType.Int:
                    result = Integer;
                    break;
                case UserValueType.String:
                    if (TryParse(Str, UserValueType.Int, out UserValue value))
                        result = value.Integer;
                    break;
            }
            return result;
        }

        /// <summary>
        /// value starts as an Int-tagged 0, so on failure the caller gets that whatever vt asked
        /// for. Decimal text is parsed with Integer style, which allows surrounding whitespace and
        /// a leading sign: "0x1F" for Byte gives 31, and "-5" for Byte fails. A vt without a case
        /// leaves result false.
        /// </summary>
        public static bool TryParse(string str, UserValueType vt, out UserValue value)
        {
            value = new UserValue(0);
            string pureStr;
            NumberStyles style;
            if (IsHex(str))
            {
                // HexNumber accepts neither a prefix nor a sign, so the prefix is cut off first,
                // and "0x-1" still fails.
                pureStr = str.Substring(2);
                style = NumberStyles.HexNumber;
            }
            else
            {
                pureStr = str;
                style = NumberStyles.Integer;
            }

            var result = false;
            switch (vt)
            {
                case UserValueType.Byte:
                    {
                        result = byte.TryParse(pureStr, style, null, out byte v);
                        if (result)
                            value = new UserValue(v);
                    }
                    break;
                case UserValueType.SByte:
                    {
                        result = SByte.TryParse(pureStr, style, null, out sbyte v);
                        if (result)
                            value = new UserValue(v);
                    }
                    break;
                case UserValueType.Short:
                    {
                        result = Int16.TryParse(pureStr, style, null, out short v);
                        if (result)
                            value = new UserValue(v);
                    }
                    break;
                case UserValueType.UShort:
                    {
                        result = UInt16.TryParse(pureStr, style, null, out ushort v);
                        if (result)
                            value = new UserValue(v);
                    }
                    break;
                case UserValueType.Int:
                    {
                        result = Int32.TryParse(pureStr, style, null, out int v);
                        if (result)
                            value = new UserValue(v);
                    }
                    break;
                case UserValueType.Uint:
                    {
                        result = UInt32.TryParse(pureStr, style, null, out uint v);
                        if (result)
                            value = new UserValue(v);
                    }
                    break;
                case UserValueType.String:
                    value = new UserValue(str);
                    break;
            }
            return result;
        }
    }
}
