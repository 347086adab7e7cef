using System;
using System.Text;
using System.Threading;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.Device
{
    /// <summary>
    /// EtherCAT 设备层
    /// </summary>
    public abstract class EtherCATDevice : ISubDevice
    {
        /// <summary>
        /// 保存参数.
        /// </summary>
        /// <returns></returns>
        public abstract bool SaveParameter();
        /// <summary>
        /// 恢复参数.
        /// </summary>
        /// <returns></returns>
        public abstract bool RestoreParameter();
        /// <summary>
        /// 获取从站号
        /// </summary>
        public int Number { get; }

        /// <summary>
        /// 获取子站信息
        /// </summary>
        public SlaveInformation Info { get; }

        /// <summary>
        /// 初始化 <see cref="EtherCATDevice"/> class.
        /// </summary>
        /// <param name="info">子站信息.</param>
        /// <param name="number">从站号.</param>
        protected EtherCATDevice(SlaveInformation info, int number)
        {
            // Every SDO call on this device is addressed by Number through Operation.
            Info = info;
            Number = number;
        }

        /// <summary>
        /// Determines whether [is saved successfully].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is saved successfully]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSavedSuccessfully()
        {
            return Operation.IsSaveParameterSuccess(Number);
        }
        /// <summary>
        /// Determines whether [is restored succuessfully].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is restored succuessfully]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsRestoredSuccessfully()
        {
            return Operation.IsRestoreParameterSuccess(Number);
        }

        /// <summary>
        /// 保存参数并等待完成
        /// </summary>
        /// <param name="timeout">超时(ms)</param>
        /// <param name="token">取消标记</param>
        public bool SaveParameter(int timeout, CancellationToken token)
        {
            // The save is requested first and then polled. Its return value is ignored; only
            // IsSavedSuccessfully decides success.
            SaveParameter();
            var tick = Environment.TickCount;

            // Busy-waits without sleeping. Cancellation and timeout are checked before each poll,
            // so a cancel returns false even if the save had already finished.
            do
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // Subtracting TickCount values stays correct across its wraparound. Example: start
                // 2147483000, now -2147483000, difference 1296 ms.
                if ((Environment.TickCount - tick) > timeout)
                {
                    return false;
                }
            }
            while (!IsSavedSuccessfully());

            return true;
        }

        /// <summary>
        /// 写入通讯数据.
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">值</param>
        /// <exception cref="ArgumentNullException"></exception>
        public virtual int Write(ushort index, byte subIndex, byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Returns Operation's raw status code. WriteEx returns an SdoResponse instead.
            return Operation.SdoWrite(Number, index, subIndex, value);
        }

        /// <summary>
        /// 写入通讯数据
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">值</param>
        /// <param name="length">长度</param>
        /// <exception cref="ArgumentNullException">value;value</exception>
        public virtual SdoResponse WriteEx(ushort index, byte subIndex, byte[] value, int length)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return Operation.SdoWriteEx(Number, index, subIndex, value, length);
        }

        /// <summary>
        /// Write Int32
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">值</param>
        public virtual SdoResponse WriteInt32(ushort index, byte subIndex, int value)
        {
            // BitConverter uses machine byte order, which is little-endian on .NET Framework
            // hosts, the same order as EtherCAT data.
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// Writes the u int32.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse WriteUInt32(ushort index, byte subIndex, uint value)
        {
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// Write Int16
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">值</param>
        public virtual SdoResponse WriteInt16(ushort index, byte subIndex, short value)
        {
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// Writes the byte.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse WriteByte(ushort index, byte subIndex, byte value)
        {
            var buffer = new byte[1] { value };
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// Writes the s byte.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse WriteSByte(ushort index, byte subIndex, sbyte value)
        {
            // The cast keeps the two's-complement bits, so -1 is sent as 0xFF.
            var buffer = new byte[1] { (byte)value };
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// Writes the u int16.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse WriteUInt16(ushort index, byte subIndex, ushort value)
        {
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// The C# type of the argument decides how many bytes are sent. Example: (byte)1 sends 1
        /// byte, 1u sends 4.
        /// </summary>
        public virtual SdoResponse Write(ushort index, byte subIndex, uint value)
        {
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        public virtual SdoResponse Write(ushort index, byte subIndex, short value)
        {
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        public virtual SdoResponse Write(ushort index, byte subIndex, ushort value)
        {
            var buffer = BitConverter.GetBytes(value);
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        public virtual SdoResponse Write(ushort index, byte subIndex, byte value)
        {
            var buffer = new byte[1] { value };
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        public virtual SdoResponse Write(ushort index, byte subIndex, sbyte value)
        {
            var buffer = new byte[1] { (byte)value };
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// 写字符数据
        /// </summary>
        /// <param name="value">字符串</param>
        /// <param name="length">字符定长</param>
        public virtual SdoResponse Write(ushort index, byte subIndex, string value, int length)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            // Characters outside ASCII are encoded as '?'.
            var tmp = Encoding.ASCII.GetBytes(value);
            // The field has a fixed length: shorter text is padded with zeros and longer text is
            // cut. Example: "AB" with length 4 gives 41 42 00 00.
            var buffer = new byte[length];
            Array.Clear(buffer, 0, buffer.Length);

            Array.Copy(tmp, 0, buffer, 0, Math.Min(tmp.Length, buffer.Length));
            return WriteEx(index, subIndex, buffer, buffer.Length);
        }

        /// <summary>
        /// 读通讯数据
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="length">长度</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public virtual byte[] Read(ushort index, byte subIndex, int length)
        {
            // Zero or negative lengths are rejected before any buffer is allocated.
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            var buffer = new byte[length];
            int bufferLength;
            // Only status 0 counts as success.
            if (Operation.SdoRead(Number, index, subIndex, buffer, out bufferLength) == 0)
            {
                // Returns null on failure or an empty reply. Otherwise the array is trimmed to the
                // bytes actually read.
                if (bufferLength > 0)
                {
                    if (bufferLength == buffer.Length)
                    {
                        return buffer;
                    }
                    var temp = new byte[bufferLength];
                    Array.Copy(buffer, temp, bufferLength);
                    return temp;
                }
            }

            return null;
        }


        /// <summary>
        /// 读 Sdo 数据
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="buffer">缓冲</param>
        /// <param name="length">长度</param>
        public virtual SdoResponse ReadEx(ushort index, byte subIndex, byte[] buffer, out int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }

            // The buffer size limits how much can be read, and length reports how many bytes came
            // back.
            return Operation.SdoReadEx(Number, index, subIndex, buffer, out length);
        }

        /// <summary>
        /// Reads the int32.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse ReadInt32(ushort index, byte subIndex, out int value)
        {
            // value stays 0 on failure or an empty reply. Callers must check the response, because
            // 0 is also a valid value.
            value = 0;
            var buffer = new byte[4];
            int len;

            var result = Operation.SdoReadEx(Number, index, subIndex, buffer, out len);
            if (result.Success)
            {
                if (len > 0)
                {
                    // A short reply leaves the remaining bytes zero. Example: a 2-byte reply FF FF
                    // reads as 65535, not -1.
                    value = BitConverter.ToInt32(buffer, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the u int32.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        public virtual SdoResponse ReadUInt32(ushort index, byte subIndex, out uint value)
        {
            value = 0;
            var buffer = new byte[4];
            int len;
            var result = Operation.SdoReadEx(Number, index, subIndex, buffer, out len);
            if (result.Success)
            {
                if (len > 0)
                {
                    value = BitConverter.ToUInt32(buffer, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// Read Int16
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">返回值</param>
        public virtual SdoResponse ReadInt16(ushort index, byte subIndex, out short value)
        {
            value = 0;
            var buffer = new byte[2];
            int len;

            var result = Operation.SdoReadEx(Number, index, subIndex, buffer, out len);
            if (result.Success)
            {
                if (len > 0)
                {
                    // A 1-byte reply 0xFF reads as 255, because the upper byte stays zero.
                    value = BitConverter.ToInt16(buffer, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// read unsigned int16
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        public virtual SdoResponse ReadUInt16(ushort index, byte subIndex, out ushort value)
        {
            value = 0;
            var buffer = new byte[2];
            int len;

            var result = Operation.SdoReadEx(Number, index, subIndex, buffer, out len);
            if (result.Success)
            {
                if (len > 0)
                {
                    value = BitConverter.ToUInt16(buffer, 0);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the byte.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse ReadByte(ushort index, byte subIndex, out byte value)
        {
            value = 0;
            var buffer = new byte[1];
            int len;

            var result = Operation.SdoReadEx(Number, index, subIndex, buffer, out len);
            if (result.Success)
            {
                if (len > 0)
                {
                    value = buffer[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the s byte.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="value">The value.</param>
        public virtual SdoResponse ReadSByte(ushort index, byte subIndex, out sbyte value)
        {
            value = 0;
            var buffer = new byte[1];
            int len;

            var result = Operation.SdoReadEx(Number, index, subIndex, buffer, out len);
            if (result.Success)
            {
                if (len > 0)
                {
                    value = (sbyte)buffer[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the string.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="subIndex">Index of the sub.</param>
        /// <param name="length">The length.</param>
        /// <param name="result">The result.</param>
        /// <returns></returns>
        public virtual SdoResponse ReadString(ushort index, byte subIndex, int length, out string result)
        {
            // The result is an empty string unless the read succeeds with at least one byte.
            result = string.Empty;

            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            var buffer = new byte[length];
            int bufferLength;

            var response = Operation.SdoReadEx(Number, index, subIndex, buffer, out bufferLength);
            if (response.Success && bufferLength > 0)
            {
                // Stops at the first zero byte. Example: 41 42 00 00 gives "AB".
                int i = 0;
                for (; i < bufferLength; i++)
                {
                    if (buffer[i] == 0)
                    {
                        break;
                    }
                }

                result = Encoding.ASCII.GetString(buffer, 0, i);
            }

            return response;
        }

        /// <summary>
        /// E/CAT状态切换.
        /// </summary>
        /// <param name="original">The original.</param>
        /// <param name="target">The target.</param>
        public void SwitchEtherCATMode(SlaveStatus original, SlaveStatus target)
        {
            Operation.ETHERCATStateMachine(original, target, Number);
        }

        /// <summary>
        /// Reads the device series.
        /// </summary>
        public virtual DeviceSeries ReadDeviceSeries()
        {
            byte[] buf = new byte[4];
            // The response is not checked. A failed read leaves buf all zero, which ends as
            // Unknown.
            ReadEx(0x1018, 0x02, buf, out _);

            int type = BitConverter.ToInt32(buf, 0);
            // Values above 0x10000 are Unknown. Bits are tested in the order 0x8000, 0x100, 0x80,
            // 0x01, and the first one set wins. Example: 0x181 gives CloseLoopStep.
            if (type > 0x010000)
            {
                return DeviceSeries.Unknown;
            }

            if ((type & 0x8000) == 0x8000)
            {
                return DeviceSeries.OpenLoopStep;
            }

            if ((type & 0x100) == 0x100)
            {
                return DeviceSeries.CloseLoopStep;
            }

            if ((type & 0x80) == 0x80)
            {
                return DeviceSeries.HighVoltagServo;
            }

            if ((type & 0x01) == 0x01)
            {
                return DeviceSeries.LowVoltagServo;
            }

            return DeviceSeries.Unknown;
        }
        /// <summary>
        /// 返回表示当前对象的字符串
        /// </summary>
        /// <returns>
        /// 表示当前对象的字符串
        /// </returns>
        public override string ToString()
        {
            // Example output "Name[3]". A device with null Info shows the fixed fallback text.
            return $"{Info?.Name ?? "Unknow Device"}[{Number}]";
        }
    }
}
