/*
 * Reads and writes single bits, bit fields and bytes of integer register values. Each extension
 * method returns a new value and leaves its input unchanged.
 */
using System;

namespace Evmenex.EtherCAT
{
    public static class BitOperationExtensions
    {
        /// <summary>
        /// 获取寄存器指定位中的值
        /// </summary>
        /// <param name="value">寄存器的值</param>
        /// <param name="begin">指定位</param>        
        /// <returns>开关状态</returns>
        public static bool GetBit(this int value, int begin)
        {
            // The right shift is arithmetic, and C# masks the shift count to five bits, so begin
            // 32 tests bit 0.
            return ((value >> begin) & 1) == 1;
        }
        /// <summary>
        /// 获取寄存中指定范围中的值,起始位宽为bit个
        /// 如value = 0x1234,begin = 4,len =8;
        /// 返回值为:0x23
        /// </summary>
        public static int GetBit(this int value, int begin, int len)
        {
            if (len <= 0) return 0;
            return ((value >> begin) & ((1 << len) - 1));
        }
        /// <summary>
        /// 设置寄存器指定位中的值
        /// </summary>
        /// <param name="value">寄存器的值</param>
        /// <param name="bit">指定位</param>
        /// <param name="boolean">开关意图</param>
        public static int SetBit(this int value, int bit, bool boolean)
        {
            // Clears the bit first, then ORs in the 1 or 0 that Convert.ToInt32 gives for the
            // bool.
            return (value & ~(1 << bit)) | (Convert.ToInt32(boolean) << bit);
        }
        /// <summary>
        /// 设置寄存器中从begin开始、位宽为len的范围中的值
        /// </summary>
        public static int SetBit(this int value, int begin, int len, int field)
        {
            // An invalid range returns 0, not value. Because begin + len must stay at or under 31,
            // bit 31 can never be written.
            if (len <= 0 || begin < 0 || begin > 31 || begin + len > 31)
                return 0;
            // For begin 4 and len 8 the mask is 0xFFF & ~0xF = 0xFF0. Bits of field above len are
            // dropped by the second mask.
            int mask = ((1 << (begin + len)) - 1) & ~((1 << begin) - 1);
            return (value & ~mask) | ((field << begin) & mask);
        }
        /// <summary>
        /// 获取short的低字节
        /// </summary>
        /// <param name="value">short值</param>
        public static byte GetLoByte(this short value)
        {
            return (byte)(value & 0xff);
        }
        /// <summary>
        /// 获取short的高字节
        /// </summary>
        public static byte GetHiByte(this short value)
        {
            // For -2 (0xFFFE) this gives 0xFF; the & 0xff removes the sign bits that the
            // arithmetic shift brings in.
            return (byte)((value >> 8) & 0xff);
        }
    }
}
