/*
 * Wraps a native EtherCAT master (ECATMST) and the WPF shell of a slave configuration tool. It
 * covers message boxes, adapter and slave discovery, slave state changes, SDO reads and writes, a
 * periodic process-data timer, ESI XML parsing into per-slave object dictionaries, binary save and
 * load of slave documents, and the modal dialogs built on them. ScanNetwork lists adapters,
 * ScanDevice connects on one of them, and RunStateLoop then exchanges process data on a timer
 * until StopStateLoop is given its id. ESI data flows from GetAllSlaveInfo through LoadSlave into
 * SlaveInformation objects keyed as index << 16 | subIndex, the same layout CreateIndex builds for
 * SlaveData lookups. SdoReadEx and SdoWriteEx share one lock; the other SDO helpers do not take
 * it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Interop;
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT
{
    public static class Operation
    {
        /// <summary>
        /// 厂家ID
        /// </summary>
        public const uint ValidVID = 0x00004321;

        public const uint InvalidPID = 0xFFFF;

        /// <summary>
        /// Shows an information box with no owner window, unlike ShowQuestion, so it is not tied to
        /// the main window.
        /// </summary>
        public static void ShowInfomation(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowError(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// This box is owned by the main window and offers OK and Cancel; only OK returns true, and
        /// Cancel or closing the box returns false.
        /// </summary>
        public static bool ShowQuestion(string title, string message)
        {
            var result = MessageBox.Show(Application.Current.MainWindow, message, title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Returns whether the box result is OK; with only an OK button offered, callers such as
        /// SaveParameterWithProgress ignore the value.
        /// </summary>
        public static bool ShowWarning(string title, string message)
        {
            MessageBoxResult result = MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
            return result == MessageBoxResult.OK;
        }

        /// <summary>
        /// Packs four ASCII characters into one UInt32, first character in the low byte and fourth
        /// in the high byte, and writes it to 0x1010 sub 1. True only means the write's working
        /// counter was nonzero, so the frame was handled; whether the store finished is checked
        /// separately by IsSaveParameterSuccess.
        /// </summary>
        public static bool SaveParameter(int slaveNumber)
        {
            return SdoWriteUInt(slaveNumber, 0x1010, 0x01, (byte)'e' + ((byte)'v' << 8) + ((byte)'a' << 16) + ((byte)'s' << 24));
        }

        /// <summary>
        /// Reads 0x1010 sub 1 back; only the value 1 counts as finished, any other value counts as
        /// not yet done.
        /// </summary>
        public static bool IsSaveParameterSuccess(int slaveNumber)
        {
            return SdoReadUInt(slaveNumber, 0x1010, 0x01) == 0x01;
        }

        /// <summary>
        /// Same pattern as SaveParameter but on 0x1011 sub 1 with a different four-character value;
        /// success is again only a nonzero working counter, and IsRestoreParameterSuccess polls for
        /// the value 1.
        /// </summary>
        public static bool RestoreParameter(int slaveNumber)
        {
            return SdoWriteUInt(slaveNumber, 0x1011, 0x01, (byte)'d' + ((byte)'a' << 8) + ((byte)'o' << 16) + ((byte)'l' << 24));
        }

        public static bool IsRestoreParameterSuccess(int slaveNumber)
        {
            return SdoReadUInt(slaveNumber, 0x1011, 0x01) == 0x01;
        }

        /// <summary>
        /// Lets the native call fill a 1024-byte ASCII buffer with adapter names separated by '*'.
        /// For a buffer holding "A*B*" followed by zero bytes, Split gives "A", "B" and a last
        /// piece of padding, and that last piece is dropped, leaving two names.
        /// </summary>
        public static List<string> ScanNetwork()
        {
            byte[] networkBuffer = new byte[1024];

            ECATMST.GetNetworkAdapter(networkBuffer);

            var adapters = Encoding.ASCII.GetString(networkBuffer).Split('*').ToList();

            if (adapters.Count > 0)
            {
                // Split always yields at least one element, so this removal always runs; it
                // discards whatever follows the final '*', including the unused zero padding.
                adapters.RemoveAt(adapters.Count - 1);
            }

            return adapters;
        }

        /// <summary>
        /// Requests Init using slave number 0 and only then closes the socket, so the state request
        /// still goes out over the open connection.
        /// </summary>
        public static void DiconnectNetwork()
        {
            ECATMST.ec_sm_request_state_extern(0, EC_SM.EC_STATE_INIT);
            ECATMST.ec_close_socket();
        }

        /// <summary>
        /// Makes a single connect attempt on the adapter at networkNumber. On failure it returns an
        /// empty list; otherwise the native call has written '*'-separated device names into the
        /// buffer, which are split the same way as in ScanNetwork, padding piece dropped.
        /// </summary>
        public static List<string> ScanDevice(int networkNumber, int slaveNumber)
        {
            byte[] deviceListBuffer = new byte[1024];

            if (!Connect(deviceListBuffer, networkNumber, slaveNumber, 1))
            {
                return new List<string>();
            }

            var dev = Encoding.ASCII.GetString(deviceListBuffer).Split('*').ToList();

            if (dev.Count > 0)
            {
                dev.RemoveAt(dev.Count - 1);
            }

            return dev;
        }

        /// <summary>
        /// Tries up to retry times and stops at the first positive return from the native connect.
        /// With retry of 0 or less the loop never runs and the result is false without any call.
        /// The same buffer is handed to every attempt, so a later attempt writes over what an
        /// earlier one left.
        /// </summary>
        public static bool Connect(byte[] buffer, int networkNumber, int slaveNumber, int retry)
        {
            for (var r = 0; r < retry; r++)
            {
                var error = ECATMST.ec_connect_extern(slaveNumber, networkNumber, buffer);

                // Logged through TraceError on every attempt, including the successful one.
                Trace.TraceError($"{nameof(ECATMST.ec_connect_extern)} return {error}");

                if (error > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills a 50-byte buffer with the slave's type id and reads its first four bytes as a
        /// UInt32 in machine byte order; the remaining bytes are ignored.
        /// </summary>
        public static uint ReadPid(int slaveNumber)
        {
            byte[] data = new byte[50];

            ECATMST.ec_GetSlvInfo(slaveNumber, DeviceInfoParam.TypeId, data);

            return BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Same as ReadPid but asks for the manufacturer id; GetAllSlaveInfo compares ESI vendor
        /// ids against ValidVID in the same numeric form.
        /// </summary>
        public static uint ReadVid(int slaveNumber)
        {
            byte[] data = new byte[50];

            ECATMST.ec_GetSlvInfo(slaveNumber, DeviceInfoParam.ManufacturerId, data);

            return BitConverter.ToUInt32(data, 0);
        }

        /// <summary>
        /// Gmd devices report one combined number; every other protocol reads three separate parts
        /// from subindexes 1 to 3 of a table chosen by axis count.
        /// </summary>
        public static SlaveVersion UploadVersion(int number, int axisCount, AppProtocol protocol)
        {
            // Sub 1 is scaled by 100 and sub 4 added, so sub 1 = 2 and sub 4 = 15 give 215 as the
            // first version part, with the other two parts fixed at 0.
            if (protocol == AppProtocol.Gmd)
            {
                //读取固件版本低字节，某些设备的高字节是0或1。有些设备的低字节没有固定的定义。
                return new SlaveVersion(
                    ECATMST.SdoReadInt32(number, 0x20A2, 0x01) * 100 + ECATMST.SdoReadInt32(number, 0x20A2, 0x04),
                    0, 0);
            }

            // Devices with fewer than four axes read from 0x3100; four or more axes read from
            // 0x5700, so an axisCount of 4 selects 0x5700.
            ushort index = (ushort)(axisCount < 4 ? 0x3100 : 0x5700);
            return new SlaveVersion(ECATMST.SdoReadInt32(number, index, 0x01),
                                    ECATMST.SdoReadInt32(number, index, 0x02),
                                    ECATMST.SdoReadInt32(number, index, 0x03));
        }

        /// <summary>
        /// Does one send and receive at once, so process data has moved before the timer's first
        /// tick, then starts a periodic multimedia timer doing the same exchange. The returned id
        /// is the only handle to it and must reach StopStateLoop to end the loop.
        /// </summary>
        public static uint RunStateLoop()
        {
            ECATMST.ec_send_processdata_extern();
            ECATMST.ec_receive_processdata_extern();

            // Period 4 ms with resolution 0, periodic and calling the delegate; the callback runs
            // on the timer's thread, not the UI thread.
            var timer = Winmm.timeSetEvent(4, 0,
                                                (uTimerID, uMsg, dwUser, dw1, dw2) =>
                                            {
                                                try
                                                {
                                                    // Exchange order matches the first call above: send
                                                    // before receive on every tick.
                                                    ECATMST.ec_send_processdata_extern();
                                                    ECATMST.ec_receive_processdata_extern();
                                                }
                                                catch (AccessViolationException e)
                                                {
                                                    // An access violation in the native exchange is only
                                                    // logged, so the timer keeps firing on the next
                                                    // tick.
                                                    Trace.TraceError($"{nameof(RunStateLoop)}: {e.Message}");
                                                }
                                            },
                                                UIntPtr.Zero, (uint)(fuEvent.TIME_PERIODIC | fuEvent.TIME_CALLBACK_FUNCTION));

            return timer;
        }

        /// <summary>
        /// Passes the id from RunStateLoop to timeKillEvent and returns its result code unchanged.
        /// </summary>
        public static uint StopStateLoop(uint id)
        {
            return Winmm.timeKillEvent(id);
        }

        /// <summary>
        /// Calls the native state refresh; GetSlaveStatus reads slave state through a separate
        /// call.
        /// </summary>
        public static void RefreshSlaveState()
        {
            ECATMST.ec_slaves_state();
        }

        /// <summary>
        /// Maps a raw state to a Chinese label; any value outside the five listed states gets the
        /// unknown-state label.
        /// </summary>
        public static string GetStatusString(int status)
        {
            switch ((SlaveState)status)
            {
                case SlaveState.Init:
                    return "初始化";
                case SlaveState.PreOperational:
                    return "预操作";
                case SlaveState.Boot:
                    return "引导";
                case SlaveState.SafeOperational:
                    return "安全操作";
                case SlaveState.Operational:
                    return "操作";
                default:
                    return "未知状态";
            }
        }

        /// <summary>
        /// With onlyOp false, PreOperational, SafeOperational and Operational all count; with
        /// onlyOp true only Operational does. Init, Boot and unknown values are always false.
        /// </summary>
        public static bool IsOp(int status, bool onlyOp = false)
        {
            switch ((SlaveState)status)
            {
                case SlaveState.PreOperational:
                case SlaveState.SafeOperational:
                    return !onlyOp;
                case SlaveState.Operational:
                    return true;
                default:
                    return false;
            }
        }
                       
        /// <summary>
        /// Only the low four bits matter: 0x10 gives 0 and counts as offline, 0x12 gives 2 and
        /// counts as online.
        /// </summary>
        public static bool IsSlaveOnline(int slaveStatus)
        {
            return (slaveStatus & 0x0F) >= 1;
        }

        /// <summary>
        /// Reads the State info into a 50-byte buffer and keeps only the low four bits of the first
        /// byte, so the result is in 0 to 15.
        /// </summary>
        public static int GetSlaveStatus(int slaveNumber)
        {
            var data = new byte[50];

            ECATMST.ec_GetSlvInfo(slaveNumber, DeviceInfoParam.State, data);

            return data[0] & 0x0F;
        }

        /// <summary>
        /// The typed read helpers below forward straight to ECATMST, take no lock, and return only
        /// the value, with no separate failure indication.
        /// </summary>
        public static short SdoReadShort(int slaveNumber, ushort index, byte subIndex)
        {
            return ECATMST.SdoReadInt16(slaveNumber, index, subIndex);
        }

        public static ushort SdoReadUShort(int slaveNumber, ushort index, byte subIndex)
        {
            return ECATMST.SdoReadUInt16(slaveNumber, index, subIndex);
        }

        public static sbyte SdoReadSByte(int slaveNumber, ushort index, byte subIndex)
        {
            return ECATMST.SdoReadInt8(slaveNumber, index, subIndex);
        }

        public static byte SdoReadByte(int slaveNumber, ushort index, byte subIndex)
        {
            return ECATMST.SdoReadUInt8(slaveNumber, index, subIndex);
        }

        public static int SdoReadInt(int slaveNumber, ushort index, byte subIndex)
        {
            return ECATMST.SdoReadInt32(slaveNumber, index, subIndex);
        }

        public static uint SdoReadUInt(int slaveNumber, ushort index, byte subIndex)
        {
            return ECATMST.SdoReadUInt32(slaveNumber, index, subIndex);
        }

        /// <summary>
        /// Allocates exactly length bytes, lets the native call fill them, then cuts the text at
        /// the first zero byte. With length 8 and bytes "AB" followed by zeros the result is "AB";
        /// if no zero byte appears, all length bytes are decoded.
        /// </summary>
        public static string SdoReadString(int slaveNumber, ushort index, byte subIndex, int length)
        {
            var data = new byte[length];

            ECATMST.SdoReadString(slaveNumber, index, subIndex, data, length);

            var i = 0;

            // i stops at the first zero byte, or at data.Length when there is none, and becomes
            // the count passed to GetString.
            for (; i < data.Length; i++)
            {
                if (data[i] == '\0')
                {
                    break;
                }
            }
            return Encoding.ASCII.GetString(data, 0, i);
        }

        /// <summary>
        /// size enters as the buffer capacity and comes back from the native call as the byte count
        /// read, which is copied to length. No lock is taken here, unlike SdoReadEx.
        /// </summary>
        public static int SdoRead(int slaveNumber, ushort index, byte subIndex, byte[] buffer, out int length)
        {
            var size = buffer.Length;

            var result = ECATMST.ec_read_via_SDO(slaveNumber, index, subIndex, ref size, buffer);

            length = size;

            return result;
        }

        /// <summary>
        /// Serializes SdoReadEx and SdoWriteEx against each other across threads; the plain SDO
        /// helpers bypass it.
        /// </summary>
        static readonly object sdoLock = new object();

        /// <summary>
        /// Same in/out size handling as SdoRead but under sdoLock. A native access violation is
        /// turned into a response instead of being thrown, so callers always get an SdoResponse
        /// with the working counter, abort code and an exception flag.
        /// </summary>
        public static SdoResponse SdoReadEx(int slaveNumber, ushort index, byte subIndex, byte[] buffer, out int length)
        {
            lock (sdoLock)
            {
                var size = buffer.Length;

                Ret response;
                var ex = false;
                try
                {
                    // size goes in as the buffer capacity and comes back as the number of bytes
                    // actually read.
                    response = ECATMST.ec_read_via_SDO_ex(slaveNumber, index, subIndex, ref size, buffer);
                }
                catch (AccessViolationException)
                {
                    // A zero working counter marks the transfer as failed, and the last Win32
                    // error stands in the abort code field with the ex flag set.
                    response.wkc = 0;
                    //https://social.msdn.microsoft.com/Forums/zh-CN/557189a7-f72e-40e2-9c87-589bd39652c3/decompilelastwin32error?forum=csharpzhchs
                    response.abort_code = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    ex = true;
                }

                // length is only meaningful when the native call returned; after an access
                // violation it holds whatever size held then.
                length = size;

                return new SdoResponse(response.wkc, response.abort_code, ex);
            }
        }

        /// <summary>
        /// Write helpers forward to ECATMST and return nothing, except SdoWriteUInt, so failures of
        /// these writes are not reported to the caller.
        /// </summary>
        public static void SdoWriteShort(int slaveNumber, ushort index, byte subIndex, short value)
        {
            ECATMST.SdoWriteInt16(slaveNumber, index, subIndex, value);
        }

        public static void SdoWriteUShort(int slaveNumber, ushort index, byte subIndex, ushort value)
        {
            ECATMST.SdoWriteUInt16(slaveNumber, index, subIndex, value);
        }

        public static void SdoWriteSByte(int slaveNumber, ushort index, byte subIndex, sbyte value)
        {
            ECATMST.SdoWriteInt8(slaveNumber, index, subIndex, value);
        }

        public static void SdoWriteByte(int slaveNumber, ushort index, byte subIndex, byte value)
        {
            ECATMST.SdoWriteUInt8(slaveNumber, index, subIndex, value);
        }

        public static void SdoWriteInt(int slaveNumber, ushort index, byte subIndex, int value)
        {
            ECATMST.SdoWriteInt32(slaveNumber, index, subIndex, value);
        }

        /// <summary>
        /// Returns true when the working counter of the write is nonzero; SaveParameter and
        /// RestoreParameter rely on this result.
        /// </summary>
        public static bool SdoWriteUInt(int slaveNumber, ushort index, byte subIndex, uint value)
        {
            return ECATMST.SdoWriteUInt32(slaveNumber, index, subIndex, value).wkc != 0;
        }

        /// <summary>
        /// Always sends the whole buffer; use SdoWriteEx to send only a leading part.
        /// </summary>
        public static int SdoWrite(int slaveNumber, ushort index, byte subIndex, byte[] buffer)
        {
            return ECATMST.ec_write_via_SDO(slaveNumber, index, subIndex, buffer.Length, buffer);
        }

        /// <summary>
        /// Sends only the first length bytes of buffer under sdoLock; an access violation is caught
        /// and reported through the response as in SdoReadEx.
        /// </summary>
        public static SdoResponse SdoWriteEx(int slaveNumber, ushort index, byte subIndex, byte[] buffer, int length)
        {
            lock (sdoLock)
            {
                Ret response;
                var ex = false;
                try
                {
                    response = ECATMST.ec_write_via_SDO_ex(slaveNumber, index, subIndex, length, buffer);
                }
                catch (AccessViolationException)
                {
                    response.wkc = 0;
                    //https://social.msdn.microsoft.com/Forums/zh-CN/557189a7-f72e-40e2-9c87-589bd39652c3/decompilelastwin32error?forum=csharpzhchs
                    response.abort_code = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    ex = true;
                }

                return new SdoResponse(response.wkc, response.abort_code, ex);
            }
        }

        /// <summary>
        /// Forces Init first and ignores that result, then requests Boot; success means the native
        /// call reported Boot as the reached state.
        /// </summary>
        public static bool BootSlave(int slaveNumber)
        {
            ECATMST.ec_sm_request_state_extern(slaveNumber, EC_SM.EC_STATE_INIT);

            return ECATMST.ec_sm_request_state_boot_extern(slaveNumber) == EC_SM.EC_STATE_BOOT;
        }

        /// <summary>
        /// Each single-state helper returns true only when the state reported back equals the one
        /// requested; ChangeSlaveStatus dispatches to these.
        /// </summary>
        public static bool InitSlave(int slaveNumber)
        {
            return ECATMST.ec_sm_request_state_extern(slaveNumber, EC_SM.EC_STATE_INIT) == EC_SM.EC_STATE_INIT;
        }

        public static bool PreOpSlave(int slaveNumber)
        {
            return ECATMST.ec_sm_request_state_extern(slaveNumber, EC_SM.EC_STATE_PRE_OP) == EC_SM.EC_STATE_PRE_OP;
        }

        public static bool SafeOpSlave(int slaveNumber)
        {
            return ECATMST.ec_sm_request_state_extern(slaveNumber, EC_SM.EC_STATE_SAFE_OP) == EC_SM.EC_STATE_SAFE_OP;
        }

        public static bool OperSlave(int slaveNumber)
        {
            return ECATMST.ec_sm_request_state_extern(slaveNumber, EC_SM.EC_STATE_OPER) == EC_SM.EC_STATE_OPER;
        }

        /// <summary>
        /// Forwards file path, name, password and the packetNumber pointer to the native FoE update
        /// unchanged and returns its Ret.
        /// </summary>
        public static Ret UpdateFoe(int slaveNumber, string filePath, string fileName, uint password, IntPtr packetNumber)
        {
            return ECATMST.foe_fw_update(slaveNumber, filePath, fileName, password, packetNumber);
        }

        /// <summary>
        /// Null or empty text gives 0. Text starting with '#' has its first two characters dropped
        /// and the rest parsed as hex, so "#x1F" gives 31; any other text is parsed as decimal, and
        /// out-of-range or malformed text throws from Convert.
        /// </summary>
        public static byte StringToByte(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            if (s[0] == '#')
            {
                return Convert.ToByte(s.Substring(2, s.Length - 2), 16);
            }

            return Convert.ToByte(s);
        }

        /// <summary>
        /// Same rules as StringToByte for a signed byte; hex text above 0x7F wraps negative, so
        /// "#xFF" gives -1.
        /// </summary>
        public static sbyte StringToSByte(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            if (s[0] == '#')
            {
                return Convert.ToSByte(s.Substring(2, s.Length - 2), 16);
            }

            return Convert.ToSByte(s);
        }

        /// <summary>
        /// Same rules for a 16-bit signed value; "#xFFFF" gives -1 while "65535" in decimal throws
        /// as out of range.
        /// </summary>
        public static short StringToShort(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            if (s[0] == '#')
            {
                return Convert.ToInt16(s.Substring(2, s.Length - 2), 16);
            }

            return Convert.ToInt16(s);
        }

        /// <summary>
        /// Same rules for an unsigned 16-bit value; a negative decimal string throws.
        /// </summary>
        public static ushort StringToUShort(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            if (s[0] == '#')
            {
                return Convert.ToUInt16(s.Substring(2, s.Length - 2), 16);
            }

            return Convert.ToUInt16(s);
        }

        /// <summary>
        /// Same rules for a 32-bit signed value.
        /// </summary>
        public static int StringToInt(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            if (s[0] == '#')
            {
                return Convert.ToInt32(s.Substring(2, s.Length - 2), 16);
            }

            return Convert.ToInt32(s);
        }

        /// <summary>
        /// The parser LoadSlave uses for indexes, bit sizes, attributes and LCIDs; a missing node
        /// passes null and yields 0.
        /// </summary>
        public static uint StringToUint(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            if (s[0] == '#')
            {
                return Convert.ToUInt32(s.Substring(2, s.Length - 2), 16);
            }

            return Convert.ToUInt32(s);
        }

        /// <summary>
        /// Catches any parse or type failure, logs the object's index, subindex, name and the text,
        /// and returns an empty string instead of throwing.
        /// </summary>
        public static string StringToDecimal(string numbericText, SlaveObject so)
        {
            var result = string.Empty;

            try
            {
                result = StringToDecimal(numbericText, so.DataType, so.NumberStyle);
            }
            catch (Exception)
            {
                Trace.TraceError("Index=0x{0:X}, SubIndex=0x{1:X}, Name={2}, Value={3}, 解析失败", so.Index, so.SubIndex, so.Name, numbericText);
            }

            return result;
        }

        /// <summary>
        /// Parses the text with the integer parser matching the ESI type name and formats it back
        /// as decimal or as "0x" hex. Empty text gives empty, STRING is returned unchanged, and any
        /// other type name throws NotImplementedException.
        /// </summary>
        public static string StringToDecimal(string numbericText, string dataType, System.Globalization.NumberStyles numberStyle = System.Globalization.NumberStyles.Number)
        {
            if (string.IsNullOrEmpty(numbericText))
            {
                return string.Empty;
            }

            // Formatting follows the number's own width: INT text "#xFFFF" parses to -1 and prints
            // "0xFFFF" in hex style or "-1" in decimal style.
            var hex = numberStyle == System.Globalization.NumberStyles.HexNumber ? "0x{0:X}" : "{0}";

            var result = string.Empty;

            switch (dataType)
            {
                case "SINT":
                    result = string.Format(hex, StringToSByte(numbericText));
                    break;
                // BOOL is handled as an unsigned byte.
                case "BOOL":
                case "USINT":
                    result = string.Format(hex, StringToByte(numbericText));
                    break;
                case "INT":
                    result = string.Format(hex, StringToShort(numbericText));
                    break;
                case "UINT":
                    result = string.Format(hex, StringToUShort(numbericText));
                    break;
                case "DINT":
                    result = string.Format(hex, StringToInt(numbericText));
                    break;
                case "UDINT":
                    result = string.Format(hex, StringToUint(numbericText));
                    break;
                case "STRING":
                    result = numbericText;
                    break;
                default:
                    throw new NotImplementedException();
            }

            return result;
        }

        /// <summary>
        /// Decodes an ESI attribute word into use, work attribute, visibility and number style,
        /// with different bit layouts for Gmd and every other protocol.
        /// </summary>
        public static ParameterAttribute MakeParameterAttribute(uint attr, AppProtocol protocol)
        {
            //https://stackoverflow.com/questions/32642801/c-sharp-extract-a-set-of-bits-from-an-int32-value
            var parameterAttribute = new ParameterAttribute();

            uint mask;
            uint resultant;

            if (protocol == AppProtocol.Gmd)
            {
                // Bits 7 to 9 give the work attribute, bit 0 the used flag and bit 1 visibility.
                // For attr 0x183: 0x183 & 0x380 = 0x180, shifted right by 7 gives 3; bit 0 is set
                // so it is used, and bit 1 is set so it is visible. Gmd always shows numbers in
                // decimal.
                mask = 0x380;//0b0000_0011_1000_0000;
                resultant = (attr & mask) >> 7;
                parameterAttribute.IsUsed = ((int)attr).GetBit(0); // 使能
                parameterAttribute.WorkAttribute = (ParameterWorkAttribute)resultant; // bit 7-9
                parameterAttribute.IsVisiable = (attr & 0x02) == 0x02; //2 = 0b0010
                parameterAttribute.NumberStyle = System.Globalization.NumberStyles.Number;
            }
            else
            {
                // Masks 0x1C and shifts right by 3, so attr 0x19 gives 0x18 >> 3 = 3. The used
                // flag is not assigned in this branch.
                mask = 0x1C; //28 = 0b0001_1100
                resultant = (attr & mask) >> 3;

                parameterAttribute.WorkAttribute = (ParameterWorkAttribute)resultant;

                // Bit 0 picks the number style: 0 gives decimal, 1 gives hex.
                mask = 0x01;//0b0000_0001
                resultant = attr & mask;
                if(resultant == 0)
                {
                    parameterAttribute.NumberStyle = System.Globalization.NumberStyles.Number;
                }
                else if(resultant == 1)
                {
                    parameterAttribute.NumberStyle = System.Globalization.NumberStyles.HexNumber;
                }
                else
                {
                    parameterAttribute.NumberStyle = System.Globalization.NumberStyles.Number;                    
                }

                // Visibility comes from bit 6 in this layout, so attr 0x41 is visible and shown in
                // hex.
                parameterAttribute.IsVisiable = (attr & 0x40) == 0x40; //0x40 = 0b01000000
            }

            return parameterAttribute;
        }

        /// <summary>
        /// Does nothing when the node is missing or empty, so the number style from the attribute
        /// word stays. Otherwise "HEX" in any letter case selects hex and any other text selects
        /// decimal, overriding the attribute.
        /// </summary>
        private static void SetShowType(SlaveObject obj, XmlNode node)
        {
            var showType = node?.InnerText.ToUpper();

            if (!string.IsNullOrEmpty(showType))
            {
                obj.NumberStyle = showType == "HEX" ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Number;
            }
        }

        /// <summary>
        /// Loads every *.xml under the ESI folder next to the executable and keeps devices only
        /// from files whose vendor id equals ValidVID. Each product code and version pair is kept
        /// once, so when two files describe the same pair the one enumerated first wins.
        /// </summary>
        public static IEnumerable<SlaveInformation> GetAllSlaveInfo()
        {
            var slaves = new List<SlaveInformation>();

            var binDir = GetBinaryDirectory();
            var esiDir = Path.Combine(binDir, "ESI");

            if (Directory.Exists(esiDir))
            {
                foreach (var file in Directory.EnumerateFiles(esiDir, "*.xml"))
                {
                    var doc = new XmlDocument();

                    doc.Load(file);

                    SlaveGroup group = new SlaveGroup();

                    // Only the first Group's Type and Name are read, and that one SlaveGroup
                    // object is shared by every device from this file.
                    var groupType = doc.DocumentElement.SelectSingleNode("/EtherCATInfo/Descriptions/Groups/Group/Type");

                    if (groupType != null)
                    {
                        group.Type = groupType.InnerText;
                    }

                    var groupName = doc.DocumentElement.SelectSingleNode("/EtherCATInfo/Descriptions/Groups/Group/Name");

                    if (groupName != null)
                    {
                        group.Name = groupName.InnerText;
                    }

                    var vendorIdNode = doc.DocumentElement.SelectSingleNode("/EtherCATInfo/Vendor/Id");

                    if (vendorIdNode != null)
                    {
                        // Parsed with uint.TryParse, which reads decimal only; a hex vendor id
                        // such as "#x4321" fails, leaves vid at 0 and skips the file, unlike
                        // GetESIFile which accepts the '#' form.
                        uint.TryParse(vendorIdNode.InnerText, out var vid);

                        if (vid == ValidVID)
                        {
                            foreach (XmlNode node in doc.DocumentElement.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device"))
                            {
                                var slave = new SlaveInformation();

                                slave.Group = group;

                                // The callback rejects a device whose product code and version
                                // already appear in the list, and LoadSlave checks it before
                                // parsing the dictionary, so duplicates cost no dictionary
                                // parsing.
                                if (LoadSlave(slave, node, (id, ver) => !slaves.Any(s => s.ProductCode == id && s.Version == ver)))
                                {
                                    slaves.Add(slave);
                                }
                            }
                        }
                    }
                }
            }

            return slaves;
        }

        /// <summary>
        /// Searches the ESI folder under the current working directory, not the executable folder
        /// used by GetAllSlaveInfo, and returns the first Device node whose vendor and product code
        /// match; null when nothing matches or the folder is absent.
        /// </summary>
        public static XmlNode GetESIFile(uint vid, uint pid)
        {
            var dir = Directory.GetCurrentDirectory() + "\\ESI";
            if (Directory.Exists(dir))
            {
                foreach (var file in Directory.EnumerateFiles(dir, "*.xml"))
                {
                    var doc = new XmlDocument();

                    doc.Load(file);

                    //从ESI文件中获取厂家ID
                    var vendorid = StringToUint(doc.DocumentElement.SelectSingleNode("/EtherCATInfo/Vendor/Id")?.InnerText);

                    if (vid == vendorid)
                    {
                        foreach (XmlNode node in doc.DocumentElement.SelectNodes("/EtherCATInfo/Descriptions/Devices/Device"))
                        {
                            // The product code goes through StringToUint, so both decimal and "#x"
                            // hex forms compare correctly against pid.
                            var productcode = StringToUint(node.SelectSingleNode("Type")?.Attributes["ProductCode"].Value);
                            if (productcode == pid)
                            {
                                return node;
                            }
                        }
                    }
                    else
                    {
                        // Files from other vendors are emptied right after the check; a matching
                        // file is kept alive by the returned node.
                        doc.RemoveAll();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills slave from one ESI Device node: header fields first, then the validate callback,
        /// then the object dictionary. Returns false on a null node, when the callback rejects the
        /// product code and version, or when the Dictionary section is absent; otherwise true, even
        /// if no object was added. Existing dictionary entries with the same key are updated in
        /// place, new ones are added only when their attribute marks them used.
        /// </summary>
        public static bool LoadSlave(SlaveInformation slave, XmlNode doc, Func<uint, SlaveVersion, bool> validateCallBack)
        {
            if (doc == null)
            {
                return false;
            }

            // 工程协议（RS232、PDO、Lecom CA等）
            var protocol = AppProtocol.Rs232;

            // The name is the inner text of the Type element, the same element whose ProductCode
            // attribute is read next.
            var name = doc.SelectSingleNode("Type")?.InnerText;

            slave.Name = name;

            slave.ProductCode = StringToUint(doc.SelectSingleNode("Type")?.Attributes["ProductCode"]?.Value);

            // 轴数量
            var axisSingleNode = doc.SelectSingleNode("Profile/ChannelCount");

            if (axisSingleNode != null)
            {
                // ChannelCount is parsed with StringToUint and cast, so a missing count leaves
                // AxisCount as it was.
                slave.AxisCount = (int)StringToUint(axisSingleNode.InnerText);
            }

            //应用层协议
            var appProtocolNode = doc.SelectSingleNode("Profile/AppProtocol");

            if (appProtocolNode != null)
            {
                // The number is cast straight to AppProtocol; it decides which bit layout
                // MakeParameterAttribute uses for every object below.
                protocol = (AppProtocol)StringToUint(appProtocolNode.InnerText);
            }

            slave.AppProtocol = protocol;

            // 版本
            var versionNode = doc.SelectSingleNode("VendorSpecific/Version");

            if (versionNode != null)
            {
                slave.Version = SlaveVersion.Parse(versionNode.InnerText);
            }
            else
            {
                slave.Version = new SlaveVersion(0, 0, 0);
            }

            // Boot support depends only on whether BootStrap exists. With text of at least six
            // characters, characters 4 and 5 are read as a hex byte: "00108000..." gives "80", so
            // 128. Shorter text or no BootStrap gives 124.
            var bootStrapNode = doc.SelectSingleNode("Eeprom/BootStrap");

            if (bootStrapNode != null)
            {
                slave.IsSupportBoot = true;

                if (bootStrapNode.InnerText.Length < 6)
                {
                    slave.FOEFrameLength = 124;
                }
                else
                {
                    string frameLength = bootStrapNode.InnerText.Substring(4, 2);

                    slave.FOEFrameLength = int.Parse(frameLength, System.Globalization.NumberStyles.HexNumber);
                }
            }
            else
            {
                slave.IsSupportBoot = false;

                slave.FOEFrameLength = 124;
            }

            // The callback sees product code and version before any dictionary work, so a rejected
            // device returns false with only its header fields set.
            if (!validateCallBack(slave.ProductCode, slave.Version))
            {
                return false;
            }

            var dictionaryNode = doc.SelectSingleNode("Profile/Dictionary");

            if (dictionaryNode == null)
            {
                return false;
            }

            var dataTypeNodeCollection = dictionaryNode.SelectNodes("DataTypes/DataType");

            if (dataTypeNodeCollection == null)
            {
                return false;
            }

            var objectNodeCollection = dictionaryNode.SelectNodes("Objects/Object");

            if (objectNodeCollection == null)
            {
                return false;
            }

            // Each Object yields one entry at sub 0 or one entry per paired subitem; objects with
            // no Info element add nothing.
            foreach (XmlNode node in objectNodeCollection)
            {
                var indexNode = node.SelectSingleNode("Index");

                var index = StringToUint(indexNode?.InnerText);

                var nameNodeCollection = node.SelectNodes("Name");

                string indexDescription = string.Empty;

                // The name whose LcId equals the current culture's LCID is used, the last match
                // winning; with no match the first Name is taken, and with no Name the description
                // stays empty.
                foreach (XmlNode descriptionNode in nameNodeCollection)
                {
                    int lcid = (int)StringToUint(descriptionNode.Attributes["LcId"]?.InnerText);

                    if (System.Globalization.CultureInfo.CurrentCulture.LCID == lcid)
                    {
                        indexDescription = descriptionNode.InnerText;
                    }
                }

                if (string.IsNullOrEmpty(indexDescription))
                {
                    if (nameNodeCollection.Count > 0)
                    {
                        indexDescription = nameNodeCollection[0].InnerText;
                    }
                }

                indexNode = node.SelectSingleNode("Type");

                var type = indexNode?.InnerText;

                indexNode = node.SelectSingleNode("BitSize");

                // BitSize is read without a null check, so every Object needs a BitSize element.
                var bitSize = StringToUint(indexNode.InnerText);

                indexNode = node.SelectSingleNode("Flags/Access");

                var access = indexNode?.InnerText;

                // Mapping text is the PdoMapping text plus "PDO", so "R" gives "RPDO"; without
                // PdoMapping it is "No PDO".
                indexNode = node.SelectSingleNode("Flags/PdoMapping");

                string pdoMapping;

                if (indexNode == null)
                {
                    pdoMapping = "No PDO";
                }
                else
                {
                    pdoMapping = indexNode.InnerText + "PDO";
                }

                indexNode = node.SelectSingleNode("Info");

                if (indexNode != null)
                {
                    // Objects whose Info has SubItem children take the per-subitem path; an Info
                    // with none takes the single-entry path at sub 0.
                    var subInfoNodeCollection = node.SelectNodes("Info/SubItem");

                    if (subInfoNodeCollection != null && subInfoNodeCollection.Count > 0)
                    {
                        //复杂类型
                        foreach (XmlNode dataTypeNode in dataTypeNodeCollection)
                        {
                            indexNode = dataTypeNode.SelectSingleNode("Name");
                            // Only the DataType whose Name equals the object's Type is used for
                            // its subitems.
                            if (indexNode.InnerText != type)
                            {
                                continue;
                            }

                            var subItemNodeCollection = dataTypeNode.SelectNodes("SubItem");
                            if (subItemNodeCollection != null && subItemNodeCollection.Count > 0)
                            {
                                // Subitems are paired by position: the i-th DataType SubItem gives
                                // subindex, size, type and access, the i-th Info SubItem gives
                                // name, limits and attributes. With 5 type subitems and 3 info
                                // subitems only 3 entries result.
                                var subItemCount = Math.Min(subInfoNodeCollection.Count, subItemNodeCollection.Count);

                                for (int i = 0; i < subItemCount; i++)
                                {
                                    var subItemNode = subItemNodeCollection[i];

                                    indexNode = subItemNode.SelectSingleNode("SubIdx");

                                    var subIndex = StringToUint(indexNode?.InnerText);

                                    nameNodeCollection = subInfoNodeCollection[i].SelectNodes("Name");

                                    string description = string.Empty;

                                    foreach (XmlNode subInfoNode in nameNodeCollection)
                                    {
                                        int lcid = (int)StringToUint(subInfoNode.Attributes["LcId"]?.InnerText);

                                        if (System.Globalization.CultureInfo.CurrentCulture.LCID == lcid)
                                        {
                                            description = subInfoNode.InnerText;
                                        }
                                    }

                                    if (string.IsNullOrEmpty(description))
                                    {
                                        if (nameNodeCollection.Count > 0)
                                        {
                                            description = nameNodeCollection[0].InnerText;
                                        }
                                    }

                                    indexNode = subItemNode.SelectSingleNode("BitSize");

                                    var subBitSize = StringToUint(indexNode?.InnerText);

                                    indexNode = subItemNode.SelectSingleNode("Type");

                                    var subType = indexNode?.InnerText;

                                    indexNode = subItemNode.SelectSingleNode("Flags/Access");

                                    var subAccess = indexNode?.InnerText;

                                    // & binds tighter than |, so this is index << 16 | (subIndex &
                                    // 0xFF); index 0x1018 with sub 2 gives 0x10180002.
                                    var key = index << 16 | subIndex & 0xFF;

                                    // A key already present, from earlier content of the
                                    // dictionary or a repeated key in this file, is updated in
                                    // place; this branch does not change Visible or check the used
                                    // flag.
                                    if (slave.ObjectDictionary.ContainsKey(key))
                                    {
                                        SlaveObject data = slave.ObjectDictionary[key];

                                        data.Index = (ushort)index;
                                        data.SubIndex = (byte)subIndex;
                                        // Integer division by 8, so a 1-bit BOOL gets length 0 and
                                        // a 16-bit item gets 2.
                                        data.Length = (int)(subBitSize / 8);
                                        // Type names are cut to six characters, so "STRING(20)"
                                        // becomes "STRING" while "UDINT" stays unchanged;
                                        // StringToDecimal matches on this short name.
                                        data.DataType = subType?.Substring(0, Math.Min(subType.Length, 6));
                                        data.Name = description;
                                        data.Access = subAccess;
                                        data.Mapping = pdoMapping;
                                        // Access comparison ignores case, so "RO" and "ro" are
                                        // both read-only.
                                        data.IsReadOnly = subAccess.ToLower() == "ro";

                                        // The path is relative to the Info SubItem, so each
                                        // subitem has its own attribute word.
                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/VendorSpecific/Attribute");

                                        var pa = MakeParameterAttribute(StringToUint(indexNode?.InnerText), protocol);

                                        data.ForceType = pa.WorkAttributeText;
                                        data.NumberStyle = pa.NumberStyle;

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/VendorSpecific/ShowType");
                                        SetShowType(data, indexNode);

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/MinValue");

                                        // This branch calls the throwing overload directly, so bad
                                        // limit text or an unhandled type propagates out of
                                        // LoadSlave; the new-entry branch uses the logging
                                        // overload instead. Default here always comes from
                                        // DefaultValue, even for STRING.
                                        data.Minimum = StringToDecimal(indexNode?.InnerText, data.DataType, data.NumberStyle);

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/MaxValue");

                                        data.Maximum = StringToDecimal(indexNode?.InnerText, data.DataType, data.NumberStyle);

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/DefaultValue");

                                        data.Default = StringToDecimal(indexNode?.InnerText, data.DataType, data.NumberStyle);

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/VendorSpecific/Unit");
                                        data.Unit = indexNode?.InnerText;

                                        // Correlated objects are read from the parent Object, not
                                        // from the subitem, so every subitem of one object gets
                                        // the same list. An entry with Index but no SubIdx is
                                        // skipped.
                                        var correlateObjectsNode = node.SelectNodes("Info/VendorSpecific/CorrelateObject");
                                        if (correlateObjectsNode != null && correlateObjectsNode.Count > 0)
                                        {
                                            foreach (XmlNode correlateObjectNode in correlateObjectsNode)
                                            {
                                                indexNode = correlateObjectNode.SelectSingleNode("Index");
                                                if (indexNode != null)
                                                {
                                                    var si = new SlaveIndex();

                                                    si.Index = (ushort)StringToUint(indexNode.InnerText);

                                                    indexNode = correlateObjectNode.SelectSingleNode("SubIdx");
                                                    if (indexNode != null)
                                                    {
                                                        si.SubIndex = (byte)StringToUint(indexNode.InnerText);
                                                        data.CorrelateObjects.Add(si);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // New entries follow the same field order as updates, then
                                        // also set Visible and are stored only if the used flag is
                                        // set.
                                        var data = new SlaveObject();

                                        data.Index = (ushort)index;
                                        data.SubIndex = (byte)subIndex;
                                        data.Length = (int)(subBitSize / 8);
                                        data.DataType = subType?.Substring(0, Math.Min(subType.Length, 6));
                                        data.Name = description;
                                        data.Access = subAccess;
                                        data.Mapping = pdoMapping;
                                        data.IsReadOnly = subAccess.ToLower() == "ro";

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/VendorSpecific/Attribute");

                                        var pa = MakeParameterAttribute(StringToUint(indexNode?.InnerText), protocol);

                                        data.ForceType = pa.WorkAttributeText;
                                        data.NumberStyle = pa.NumberStyle;

                                        data.Visible = pa.IsVisiable;

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/VendorSpecific/ShowType");
                                        SetShowType(data, indexNode);

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/MinValue");

                                        // New entries use the overload that logs and returns empty
                                        // on bad text or an unhandled type.
                                        data.Minimum = StringToDecimal(indexNode?.InnerText, data);

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/MaxValue");

                                        data.Maximum = StringToDecimal(indexNode?.InnerText, data);
                                        // STRING entries take their default from DefaultString as
                                        // plain text; other types parse DefaultValue through
                                        // StringToDecimal.
                                        if (data.DataType == "STRING")
                                        {
                                            indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/DefaultString");
                                            data.Default = indexNode?.InnerText;
                                        }
                                        else
                                        {
                                            indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/DefaultValue");
                                            data.Default = StringToDecimal(indexNode?.InnerText, data);
                                        }

                                        indexNode = subInfoNodeCollection[i].SelectSingleNode("Info/VendorSpecific/Unit");
                                        data.Unit = indexNode?.InnerText;

                                        var correlateObjectsNode = node.SelectNodes("Info/VendorSpecific/CorrelateObject");
                                        if (correlateObjectsNode != null && correlateObjectsNode.Count > 0)
                                        {
                                            foreach (XmlNode correlateObjectNode in correlateObjectsNode)
                                            {
                                                indexNode = correlateObjectNode.SelectSingleNode("Index");
                                                if (indexNode != null)
                                                {
                                                    var si = new SlaveIndex();

                                                    si.Index = (ushort)StringToUint(indexNode.InnerText);

                                                    indexNode = correlateObjectNode.SelectSingleNode("SubIdx");
                                                    if (indexNode != null)
                                                    {
                                                        si.SubIndex = (byte)StringToUint(indexNode.InnerText);
                                                        data.CorrelateObjects.Add(si);
                                                    }
                                                }
                                            }
                                        }

                                        // An entry not marked used is built but never stored, so
                                        // it is simply dropped.
                                        if (pa.IsUsed)
                                        {
                                            slave.ObjectDictionary.Add(key, data);
                                        }

                                    }
                                }
                            }
                            else
                            {
                                indexNode = dataTypeNode.SelectSingleNode("Name");
                                if (indexNode.InnerText.StartsWith("ARRAY"))
                                {
                                    indexNode = dataTypeNode.SelectSingleNode("BaseType");
                                    if (indexNode != null)
                                    {
                                        string baseType = indexNode.InnerText;
                                    }

                                    indexNode = dataTypeNode.SelectSingleNode("BitSize");
                                    uint bitsize = StringToUint(indexNode?.InnerText);

                                    indexNode = dataTypeNode.SelectSingleNode("ArrayInfo/LBound");
                                    uint startIndex = StringToUint(indexNode?.InnerText);

                                    indexNode = dataTypeNode.SelectSingleNode("ArrayInfo/Elements");
                                    uint count = StringToUint(indexNode?.InnerText);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Objects without subitems always go to subindex 0, so index 0x6040 gives
                        // key 0x60400000.
                        var key = index << 16;

                        // Same in-place update rule as the subitem path; here the throwing
                        // StringToDecimal overload is used for limits and default.
                        if (slave.ObjectDictionary.ContainsKey(key))
                        {
                            SlaveObject data = slave.ObjectDictionary[key];

                            data.Index = (ushort)index;
                            data.SubIndex = 0;
                            data.Length = (int)(bitSize / 8);
                            data.DataType = type?.Substring(0, Math.Min(type.Length, 6));
                            data.Name = indexDescription;
                            data.Access = access;
                            data.Mapping = pdoMapping;

                            indexNode = node.SelectSingleNode("Info/VendorSpecific/Attribute");

                            var pa = MakeParameterAttribute(StringToUint(indexNode?.InnerText), protocol);

                            data.ForceType = pa.WorkAttributeText;
                            data.NumberStyle = pa.NumberStyle;
                            data.Visible = pa.IsVisiable;

                            indexNode = node.SelectSingleNode("Info/VendorSpecific/ShowType");
                            SetShowType(data, indexNode);

                            indexNode = node.SelectSingleNode("Info/MinValue");

                            data.Minimum = StringToDecimal(indexNode?.InnerText, data.DataType, data.NumberStyle);

                            indexNode = node.SelectSingleNode("Info/MaxValue");

                            data.Maximum = StringToDecimal(indexNode?.InnerText, data.DataType, data.NumberStyle);

                            if (data.DataType == "STRING")
                            {
                                indexNode = node.SelectSingleNode("Info/DefaultString");
                                data.Default = indexNode?.InnerText;
                            }
                            else
                            {
                                indexNode = node.SelectSingleNode("Info/DefaultValue");
                                data.Default = StringToDecimal(indexNode?.InnerText, data.DataType, data.NumberStyle);
                            }

                            indexNode = node.SelectSingleNode("Info/VendorSpecific/Unit");
                            data.Unit = indexNode?.InnerText;
                            // Unlike the subitem path, IsReadOnly is set last here, from the
                            // object's own Access flag.
                            data.IsReadOnly = access.ToLower() == "ro";

                            var correlateObjectsNode = node.SelectNodes("Info/VendorSpecific/CorrelateObject");
                            if (correlateObjectsNode != null && correlateObjectsNode.Count > 0)
                            {
                                foreach (XmlNode correlateObjectNode in correlateObjectsNode)
                                {
                                    indexNode = correlateObjectNode.SelectSingleNode("Index");
                                    if (indexNode != null)
                                    {
                                        var si = new SlaveIndex();

                                        si.Index = (ushort)StringToUint(indexNode.InnerText);

                                        indexNode = correlateObjectNode.SelectSingleNode("SubIdx");
                                        if (indexNode != null)
                                        {
                                            si.SubIndex = (byte)StringToUint(indexNode.InnerText);
                                            data.CorrelateObjects.Add(si);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // New single entries read limits and default through the logging
                            // overload and are stored only when used.
                            var data = new SlaveObject();

                            data.Index = (ushort)index;
                            data.SubIndex = 0;
                            data.Length = (int)(bitSize / 8);
                            data.DataType = type?.Substring(0, Math.Min(type.Length, 6));
                            data.Name = indexDescription;
                            data.Access = access;
                            data.Mapping = pdoMapping;

                            indexNode = node.SelectSingleNode("Info/VendorSpecific/Attribute");

                            var pa = MakeParameterAttribute(StringToUint(indexNode?.InnerText), protocol);

                            data.ForceType = pa.WorkAttributeText;
                            data.NumberStyle = pa.NumberStyle;
                            data.Visible = pa.IsVisiable;

                            indexNode = node.SelectSingleNode("Info/VendorSpecific/ShowType");
                            SetShowType(data, indexNode);

                            indexNode = node.SelectSingleNode("Info/MinValue");

                            data.Minimum = StringToDecimal(indexNode?.InnerText, data);

                            indexNode = node.SelectSingleNode("Info/MaxValue");

                            data.Maximum = StringToDecimal(indexNode?.InnerText, data);

                            if (data.DataType == "STRING")
                            {
                                indexNode = node.SelectSingleNode("Info/DefaultString");
                                data.Default = indexNode?.InnerText;
                            }
                            else
                            {
                                indexNode = node.SelectSingleNode("Info/DefaultValue");
                                data.Default = StringToDecimal(indexNode?.InnerText, data);
                            }

                            indexNode = node.SelectSingleNode("Info/VendorSpecific/Unit");
                            data.Unit = indexNode?.InnerText;
                            data.IsReadOnly = access.ToLower() == "ro";

                            var correlateObjectsNode = node.SelectNodes("Info/VendorSpecific/CorrelateObject");
                            if (correlateObjectsNode != null && correlateObjectsNode.Count > 0)
                            {
                                foreach (XmlNode correlateObjectNode in correlateObjectsNode)
                                {
                                    indexNode = correlateObjectNode.SelectSingleNode("Index");
                                    if (indexNode != null)
                                    {
                                        var si = new SlaveIndex();

                                        si.Index = (ushort)StringToUint(indexNode.InnerText);

                                        indexNode = correlateObjectNode.SelectSingleNode("SubIdx");
                                        if (indexNode != null)
                                        {
                                            si.SubIndex = (byte)StringToUint(indexNode.InnerText);
                                            data.CorrelateObjects.Add(si);
                                        }
                                    }
                                }
                            }

                            if (pa.IsUsed)
                            {
                                slave.ObjectDictionary.Add(key, data);
                            }

                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each slave, reads the subindex count from the first byte of entry 0x1010 sub 0 and
        /// zeroes the stored bytes of subs 1 to that count, then does the same for 0x1011. A
        /// missing sub 0 skips that table, and missing subs in the range are skipped. Data is
        /// changed in place in the passed dictionary.
        /// </summary>
        public static void Erease1010_1011(Dictionary<int, SlaveData> slaves)
        {
            uint index = 0;

            int subCount;

            foreach (var s in slaves.Values)
            {
                index = CreateIndex(0x1010, 0);
                if (s.DataDictionary.ContainsKey(index))
                {
                    var v = s.DataDictionary[index];

                    // Only the first byte is read, so a count of 4 clears subs 1 to 4.
                    subCount = v[0];

                    for (var i = 1; i <= subCount; i++)
                    {
                        index = CreateIndex(0x1010, (byte)i);

                        if (s.DataDictionary.ContainsKey(index))
                        {
                            //1010h_1class， 保存全部参数
                            Array.Clear(s.DataDictionary[index], 0, s.DataDictionary[index].Length);
                        }
                    }
                }

                index = CreateIndex(0x1011, 0);
                if (s.DataDictionary.ContainsKey(index))
                {
                    var v = s.DataDictionary[index];

                    subCount = v[0];

                    for (var i = 1; i <= subCount; i++)
                    {
                        index = CreateIndex(0x1011, (byte)i);

                        if (s.DataDictionary.ContainsKey(index))
                        {
                            //1011h_1class，恢复默认参数
                            Array.Clear(s.DataDictionary[index], 0, s.DataDictionary[index].Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a target file and writes the whole document with BinaryFormatter; cancelling
        /// the dialog returns without writing, and FileMode.Create replaces an existing file.
        /// </summary>
        public static void Serialize(SlaveDocument document)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            var dialog = new Microsoft.Win32.SaveFileDialog();

            dialog.Filter = "对象字典数据文件|*.lsec";
            if (dialog.ShowDialog() == false)
            {
                return;
            }

            using (Stream stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
            {
                formatter.Serialize(stream, document);
            }
        }

        /// <summary>
        /// Reads a document written by Serialize, restricted through SlaveDocumentBinder to the
        /// types it accepts. A null path throws before the file is touched, and a type the binder
        /// rejects surfaces as a SerializationException from Deserialize.
        /// </summary>
        public static SlaveDocument Deserialize(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            SlaveDocument doc = null;

            var formatter = new BinaryFormatter();
            // The binder is set before Deserialize so every type name in the stream goes through
            // BindToType.
            formatter.Binder = new SlaveDocumentBinder();

            using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                doc = formatter.Deserialize(stream) as SlaveDocument;

                // Slaves stored without a version get a default SlaveVersion, so later comparisons
                // such as in CompareNetwork do not meet a null Version.
                foreach (var s in doc.Data.Values)
                {
                    if (s.Version == null)
                    {
                        s.Version = new SlaveVersion();
                    }
                }
            }

            return doc;
        }

        /// <summary>
        /// Resolves each type name from the stream and lets through only primitives, enums, a few
        /// common value types, generic collections, and types from this application's assemblies;
        /// anything else stops deserialization.
        /// </summary>
        private sealed class SlaveDocumentBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Resolution is asked not to throw, so an unknown type comes back null and is
                // rejected by IsAllowedType.
                var type = Type.GetType(typeName + ", " + assemblyName, false);

                if (!IsAllowedType(type))
                {
                    throw new SerializationException("不支持的数据类型: " + typeName);
                }

                return type;
            }

            private static bool IsAllowedType(Type type)
            {
                if (type == null)
                {
                    return false;
                }

                // Arrays are judged by their element type, so SlaveData[] is allowed if SlaveData
                // is.
                if (type.IsArray)
                {
                    return IsAllowedType(type.GetElementType());
                }

                // For a closed generic every type argument must pass first, then its definition is
                // checked. Dictionary<int, SlaveData> passes int as primitive and SlaveData by
                // assembly, then Dictionary`2 by namespace.
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    if (!type.GetGenericArguments().All(IsAllowedType))
                    {
                        return false;
                    }

                    type = type.GetGenericTypeDefinition();
                }

                // Nullable<> is listed by its definition because the generic branch above has
                // already replaced closed Nullable types with it.
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>))
                {
                    return true;
                }

                // Any type in these two namespaces is accepted once its type arguments have
                // passed.
                if (type.Namespace == "System.Collections.Generic" || type.Namespace == "System.Collections.ObjectModel")
                {
                    return true;
                }

                // Remaining types are accepted only from the assembly holding SlaveDocument or the
                // one holding Operation.
                return type.Assembly == typeof(SlaveDocument).Assembly || type.Assembly == typeof(Operation).Assembly;
            }
        }

        /// <summary>
        /// Builds the same key layout LoadSlave uses: index 0x1010 with sub 1 gives 0x10100001.
        /// </summary>
        public static uint CreateIndex(ushort index, byte subIndex)
        {
            return (uint)(index << 16) | subIndex;
        }

        /// <summary>
        /// Each axis moves the index by 0x800 before packing, so 0x6040 on axis 1 becomes 0x6840
        /// and key 0x68400000 | sub; the ushort addition wraps past 0xFFFF.
        /// </summary>
        public static uint CreateIndex(ushort index, byte subIndex, int axisIndex)
        {
            index += (ushort)(axisIndex * 0x800);

            return (uint)(index << 16) | subIndex;
        }

        public static int GetSeriesType(uint pid)
        {
            // Bit 7 of the low byte and bit 7 of the next byte select the series. For example, pid
            // 0x8012 gives 1, 0x0012 gives 2, 0x8085 gives 3 and 0x0085 gives 4.
            var b2 = (byte)((pid & 0xFF00) >> 8);
            var b1 = (byte)(pid & 0xFF);

            // The two tests on bit 7 of the low byte cover every value, so one of the first four
            // results is always returned.
            if ((b1 & 0x80) == 0)//0-1轴
            {
                if ((b2 & 0x80) != 0)
                    return 1;//BISS
                return 2;//SSI
            }

            if ((b1 & 0x80) != 0) //2-4轴
            {
                if ((b2 & 0x80) != 0)
                    return 3;//BISS
                return 4;//SSI
            }

            return -1;
        }

        /// <summary>
        /// True only when both arrays have the same length and every byte matches. ret starts false
        /// and is only set inside the loop, so two empty arrays give false.
        /// </summary>
        public static bool CompareValue(byte[] buffer0, byte[] buffer1)
        {
            bool ret = false;
            var length = buffer0.Length;
            if (buffer0.Length != buffer1.Length)
            {
                return false;
            }

            for (var i = 0; i < length; i++)
            {
                if (buffer0[i] == buffer1[i])
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Compares only the common prefix: { 1, 2 } and { 1, 2, 3 } count as equal, and an empty
        /// array matches anything.
        /// </summary>
        public static bool Compare(byte[] buffer0, byte[] buffer1)
        {
            var ret = true;

            var length = Math.Min(buffer0.Length, buffer1.Length);
            for (var i = 0; i < length; i++)
            {
                if (buffer0[i] != buffer1[i])
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Opens the offline device editor as a fixed-size tool window over the main window and
        /// blocks until it closes.
        /// </summary>
        public static void SelectDeviceDialog(ViewModels.OfflineDeviceEditViewModel viewModel)
        {
            var wnd = new Views.OfflineDeviceEditView(viewModel);

            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.WindowStyle = WindowStyle.ToolWindow;
            wnd.ResizeMode = ResizeMode.NoResize;
            wnd.Owner = Application.Current.MainWindow;
            wnd.ShowDialog();
        }

        /// <summary>
        /// Blocks until the progress window closes, then reactivates the main window so focus
        /// returns to it.
        /// </summary>
        public static void OpeartionProgressDialog(ViewModels.OperationProgressViewModel viewModel)
        {
            var wnd = new Views.OpeartionProgressView(viewModel);

            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.ResizeMode = ResizeMode.NoResize;
            wnd.Owner = Application.Current.MainWindow;
            wnd.ShowDialog();
            Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Sizes the window to half the primary screen's pixel width and height from
        /// GetSystemMetrics before centering it.
        /// </summary>
        public static void ObjectStatusDialog(ViewModels.ObjectStatusViewModel viewModel)
        {
            //根据分辨率能现窗口大小
            var screenWidth = Interop.User32.GetSystemMetrics(Interop.User32.SystemMetrics.SM_CXSCREEN);
            var screenHeight = Interop.User32.GetSystemMetrics(Interop.User32.SystemMetrics.SM_CYSCREEN);

            var wnd = new Views.ObjectStatusView(viewModel);

            wnd.Height = screenHeight / 2;
            wnd.Width = screenWidth / 2;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.WindowStyle = WindowStyle.ToolWindow;
            wnd.ResizeMode = ResizeMode.NoResize;
            wnd.Owner = Application.Current.MainWindow;
            wnd.ShowDialog();
        }

        /// <summary>
        /// Same half-screen sizing as ObjectStatusDialog, but the window keeps its default style
        /// and stays resizable.
        /// </summary>
        public static void ObjectDownloadDialog(ViewModels.ObjectDownloadViewModel viewModel)
        {
            //根据分辨率能现窗口大小
            var screenWidth = Interop.User32.GetSystemMetrics(Interop.User32.SystemMetrics.SM_CXSCREEN);
            var screenHeight = Interop.User32.GetSystemMetrics(Interop.User32.SystemMetrics.SM_CYSCREEN);

            var wnd = new Views.ObjectDownloadView(viewModel);

            wnd.Height = screenHeight / 2;
            wnd.Width = screenWidth / 2;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.Owner = Application.Current.MainWindow;
            wnd.ShowDialog();
        }

        /// <summary>
        /// Returns the window's dialog result; .Value requires the view to have set DialogResult,
        /// and the main window is reactivated before returning.
        /// </summary>
        public static bool SelectFirmwareDialog(ViewModels.SelectFirmwareViewModel viewModel)
        {
            var wnd = new Views.CpfFirmwareView(viewModel);

            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.ResizeMode = ResizeMode.NoResize;
            wnd.Owner = Application.Current.MainWindow;
            var result = wnd.ShowDialog().Value;
            Application.Current.MainWindow.Activate();
            return result;
        }

        /// <summary>
        /// Builds one comparison row per slave position from 1 to the larger slave count of the two
        /// documents, with product name and version for each side. StrickMatch is switched off
        /// while looking up names and restored afterwards.
        /// </summary>
        public static ViewModels.CompareNetworkViewModel CreateCompareNetwormVM(SlaveDocument s0, SlaveDocument s1)
        {
            var viewModel = new ViewModels.CompareNetworkViewModel();

            string productName0;
            string productName1;
            SlaveVersion version0;
            SlaveVersion version1;

            // The current setting is saved so it can be put back at the end, since this is a
            // shared default manager.
            var strick = SlaveInformationManager.Default.StrickMatch;

            SlaveInformationManager.Default.StrickMatch = false;


            var count = Math.Max(s0.Count, s1.Count);

            for (var p = 1; p <= count; p++)
            {
                if (s0.Data.ContainsKey(p))
                {
                    version0 = s0.Data[p].Version;

                    var info = SlaveInformationManager.Default.GetInfo(s0.Data[p].ProductCode, version0);

                    productName0 = info == null ? "未知设备" : info.Name;
                }
                else
                {
                    version0 = new SlaveVersion(0, 0, 0);
                    // A position inside the document's count but missing from Data gets the
                    // unknown-device label; a position past the count gets the not-present label.
                    // Both get version 0.0.0.
                    if (p <= s0.Count)
                    {
                        productName0 = "未知设备";
                    }
                    else
                    {
                        productName0 = "不存在";
                    }
                }


                if (s1.Data.ContainsKey(p))
                {
                    version1 = s1.Data[p].Version;

                    var info = SlaveInformationManager.Default.GetInfo(s1.Data[p].ProductCode, version1);

                    productName1 = info == null ? "未知设备" : info.Name;
                }
                else
                {
                    version1 = new SlaveVersion(0, 0, 0);
                    if (p <= s1.Count)
                    {
                        productName1 = "未知设备";
                    }
                    else
                    {
                        productName1 = "不存在";
                    }
                }

                // Rows are added in ascending position order, with p as the row's slave number.
                viewModel.AddResult(p, productName0, version0, productName1, version1);
            }

            SlaveInformationManager.Default.StrickMatch = strick;

            return viewModel;
        }

        /// <summary>
        /// Opens the comparison at half screen size and returns its dialog result as the acceptance
        /// decision.
        /// </summary>
        public static bool CompareNetworkDialog(ViewModels.CompareNetworkViewModel viewModel)
        {
            var screenWidth = Interop.User32.GetSystemMetrics(Interop.User32.SystemMetrics.SM_CXSCREEN);
            var screenHeight = Interop.User32.GetSystemMetrics(Interop.User32.SystemMetrics.SM_CYSCREEN);

            var wnd = new Views.CompareNetworkView(viewModel);

            wnd.Height = screenHeight / 2;
            wnd.Width = screenWidth / 2;
            wnd.WindowStyle = WindowStyle.ToolWindow;
            wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wnd.Owner = Application.Current.MainWindow;
            return wnd.ShowDialog().Value;
        }

        /// <summary>
        /// Decides whether two documents describe the same network. Different slave counts show the
        /// comparison with import disabled and always return false. Equal counts accept silently
        /// only when every slave in doc1 exists in doc0 with the same product code and version;
        /// otherwise the dialog decides.
        /// </summary>
        public static bool CompareNetwork(SlaveDocument doc0, SlaveDocument doc1)
        {
            if (doc1.Count != doc0.Count)
            {
                var viewModel = CreateCompareNetwormVM(doc0, doc1);

                viewModel.EnableImport = false;

                CompareNetworkDialog(viewModel);

                return false;
            }

            var accepted = true;

            var canImport = false;

            // A version difference alone keeps scanning and allows import; a differing product
            // code or a key missing from doc0 disables import and stops at once, so a later slave
            // cannot enable it again.
            foreach (var key in doc1.Data.Keys)
            {
                if (doc0.Data.ContainsKey(key))
                {
                    if (doc0.Data[key].ProductCode == doc1.Data[key].ProductCode)
                    {
                        if (doc0.Data[key].Version != doc1.Data[key].Version)
                        {
                            accepted = false;
                            canImport = true;
                        }
                    }
                    else
                    {
                        accepted = false;
                        canImport = false;
                        break;
                    }
                }
                else
                {
                    accepted = false;
                    canImport = false;
                    break;
                }
            }

            // The dialog is shown only on a mismatch, and its result replaces accepted.
            if (!accepted)
            {
                var viewModel = CreateCompareNetwormVM(doc0, doc1);

                viewModel.EnableImport = canImport;

                accepted = CompareNetworkDialog(viewModel);
            }
            return accepted;
        }

        /// <summary>
        /// Both file dialogs return false with an empty path on cancel and true with the chosen
        /// path otherwise.
        /// </summary>
        public static bool OpenFileDialog(out string path)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = "对象字典数据文件|*.lsec";
            if (dialog.ShowDialog() == false)
            {
                path = string.Empty;

                return false;
            }
            else
            {
                path = dialog.FileName;
                return true;
            }
        }

        public static bool OpenFirmwareFileDialog(out string path)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = "固件|*.efw;*.bin;*.lsepbin;*.cpf";
            if (dialog.ShowDialog() == false)
            {
                path = string.Empty;

                return false;
            }
            else
            {
                path = dialog.FileName;
                return true;
            }
        }

        /// <summary>
        /// Saves every device and waits for all of them to confirm. If any device is offline, only
        /// a warning is shown and nothing is saved. Devices whose save request fails are listed in
        /// an error box and no waiting follows; otherwise a progress dialog polls up to 10 seconds
        /// for confirmation, then reports success or the devices that did not confirm.
        /// </summary>
        public static void SaveParameterWithProgress(IEnumerable<EtherCATDevice> devices)
        {
            List<EtherCATDevice> failedDevices = new List<EtherCATDevice>();

            if (devices.Any(d => !SlaveStatusManager.Default.IsSlaveOnline(d.Number)))
            {
                ShowWarning("Node Master Studio", "从站连接异常。请检查从站连接，");
                return;
            }

            // All save requests are sent before any confirmation is checked, so the devices save
            // in parallel.
            foreach (var device in devices)
            {
                if (!device.SaveParameter())
                {
                    failedDevices.Add(device);
                }
            }

            if (failedDevices.Count > 0)
            {
                ShowError("Node Master Studio", string.Join("、", failedDevices) + "保存失败!");
            }
            else
            {
                // The worker polls all devices until each confirms, the 10000 ms limit passes or
                // the dialog's token is cancelled, then closes the dialog itself.
                var viewModel = new ViewModels.OperationProgressViewModel("Node Master Studio", "正在保存驱动器参数", context =>
                {
                    context.Success = IsSavedSuccessfully(devices, 10000, context.TokenSource.Token);

                    context.Close();
                });

                viewModel.IsIndeterminate = true;

                // Run starts the work before the modal dialog opens; ShowDialog then blocks until
                // the worker calls Close.
                viewModel.Run();

                OpeartionProgressDialog(viewModel);

                if (viewModel.Success)
                {
                    ShowInfomation("Node Master Studio", "保存成功");
                }
                else
                {
                    // The device list is queried again after the dialog, so only devices still
                    // unconfirmed at this point are named.
                    var names = from d in devices where !d.IsSavedSuccessfully() select d.ToString();

                    ShowInfomation("Node Master Studio", string.Join("，", names) + "保存失败");
                }
            }
        }

        /// <summary>
        /// Both list dialogs are centered on and owned by the main window and block until closed.
        /// </summary>
        public static void DeviceOfflieDialog(IEnumerable<ViewModels.SlaveViewModel> devices)
        {
            var dialog = new Views.DeviceOfflineView();

            dialog.SetDeviceList(devices);

            dialog.Owner = Application.Current.MainWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        public static void DeviceVersionDialog(IEnumerable<ViewModels.DeviceVersionViewModel> devices)
        {
            var dialog = new Views.DeviceVersionView();

            dialog.SetDeviceList(devices);
            dialog.Owner = Application.Current.MainWindow;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Saves one device behind a progress dialog and shows the result; a null device returns
        /// false without any dialog.
        /// </summary>
        public static bool SaveParameterWithProgress(EtherCATDevice device)
        {
            if (device == null)
            {
                return false;
            }

            var viewModel = new ViewModels.OperationProgressViewModel("Node Master Studio", "保存参数", context =>
            {
                // Waits one second before the save starts, then allows it up to 10 seconds and the
                // dialog's cancel token.
                Thread.Sleep(1000);

                context.Success = device.SaveParameter(10 * 1000, context.TokenSource.Token);

                context.Close();
            });

            viewModel.IsIndeterminate = true;

            viewModel.Run();

            OpeartionProgressDialog(viewModel);

            ShowInfomation("Node Master Studio", viewModel.Success ? "保存成功！" : "保存失败！");

            return viewModel.Success;
        }

        /// <summary>
        /// Polls without sleeping until every device reports saved, returning true, or until
        /// cancellation or the timeout in milliseconds, returning false. The elapsed time comes
        /// from int subtraction of TickCount, which stays correct across its wrap in unchecked
        /// arithmetic.
        /// </summary>
        public static bool IsSavedSuccessfully(IEnumerable<EtherCATDevice> devices, int timeout, System.Threading.CancellationToken token)
        {
            var start = Environment.TickCount;

            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                if (Environment.TickCount - start > timeout)
                {
                    return false;
                }

                // devices is enumerated again on every pass, so a deferred query is re-run each
                // time.
                if (devices.All(d => d.IsSavedSuccessfully()))
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Hex style gives "0x" and uppercase digits; otherwise plain decimal. 255 gives "0xFF" or
        /// "255", and -1 in hex gives "0xFFFFFFFF".
        /// </summary>
        public static string IntToString(int value, System.Globalization.NumberStyles style)
        {
            const string n = "{0:D}";
            const string h = "0x{0:X}";

            if (style == System.Globalization.NumberStyles.HexNumber)
                return string.Format(h, value);
            else
                return string.Format(n, value);
        }

        /// <summary>
        /// Adds the items one by one, so each raises its own change notification; a null sequence
        /// throws before anything is added.
        /// </summary>
        public static void Append<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Moves a slave from original to target through the allowed intermediate states, one
        /// request at a time. It returns true at once when the two are equal, and false at the
        /// first refused step, leaving the slave at the last reached state.
        /// </summary>
        public static bool ETHERCATStateMachine(SlaveStatus original, SlaveStatus target, int slaveNumber)
        {
            var result = true;

            if (original == target)
                return result;

            var last = original;
            var step = SlaveStatus.Init;

            // Each pass picks the next state on the path. Init to Operation runs PreOperation,
            // SafeOperation, Operation; Operation to Boot runs Init, Boot; Boot to SafeOperation
            // runs Init, PreOperation, SafeOperation.
            do
            {
                switch (last)
                {
                    case SlaveStatus.Init:
                        switch (target)
                        {
                            case SlaveStatus.Init:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.Boot:
                                step = SlaveStatus.Boot;
                                break;
                            case SlaveStatus.PreOperation:
                            case SlaveStatus.SafeOperation:
                            case SlaveStatus.Operation:
                                step = SlaveStatus.PreOperation;
                                break;
                            default:
                                break;
                        }
                        break;
                    case SlaveStatus.Boot:
                        switch (target)
                        {
                            case SlaveStatus.Init:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.Boot:
                                step = SlaveStatus.Boot;
                                break;
                            case SlaveStatus.PreOperation:
                            case SlaveStatus.SafeOperation:
                            case SlaveStatus.Operation:
                                step = SlaveStatus.Init;
                                break;
                            default:
                                break;
                        }
                        break;
                    case SlaveStatus.PreOperation:
                        switch (target)
                        {
                            case SlaveStatus.Init:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.Boot:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.PreOperation:
                                step = SlaveStatus.PreOperation;
                                break;
                            case SlaveStatus.SafeOperation:
                            case SlaveStatus.Operation:
                                step = SlaveStatus.SafeOperation;
                                break;
                            default:
                                break;
                        }
                        break;
                    case SlaveStatus.SafeOperation:
                        switch (target)
                        {
                            case SlaveStatus.Init:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.Boot:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.PreOperation:
                                step = SlaveStatus.PreOperation;
                                break;
                            case SlaveStatus.SafeOperation:
                                step = SlaveStatus.SafeOperation;
                                break;
                            case SlaveStatus.Operation:
                                step = SlaveStatus.Operation;
                                break;
                            default:
                                break;
                        }
                        break;
                    case SlaveStatus.Operation:
                        switch (target)
                        {
                            case SlaveStatus.Init:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.Boot:
                                step = SlaveStatus.Init;
                                break;
                            case SlaveStatus.PreOperation:
                                step = SlaveStatus.PreOperation;
                                break;
                            case SlaveStatus.SafeOperation:
                                step = SlaveStatus.SafeOperation;
                                break;
                            case SlaveStatus.Operation:
                                step = SlaveStatus.Operation;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                // last advances only after a successful request, so the next pass plans from the
                // state actually reached.
                if (ChangeSlaveStatus(slaveNumber, step))
                {
                    last = step;
                }
                else
                {
                    result = false;
                    break;
                }

            } while (last != target);

            return result;
        }

        /// <summary>
        /// Maps a target state to its single request helper; an unlisted state returns false
        /// without any call.
        /// </summary>
        public static bool ChangeSlaveStatus(int slaveNumber, SlaveStatus status)
        {
            bool result;

            switch (status)
            {
                case SlaveStatus.Init:
                    result = Operation.InitSlave(slaveNumber);
                    break;
                case SlaveStatus.Boot:
                    result = Operation.BootSlave(slaveNumber);
                    break;
                case SlaveStatus.PreOperation:
                    result = Operation.PreOpSlave(slaveNumber);
                    break;
                case SlaveStatus.SafeOperation:
                    result = Operation.SafeOpSlave(slaveNumber);
                    break;
                case SlaveStatus.Operation:
                    result = Operation.OperSlave(slaveNumber);
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Returns the folder of the running executable; GetAllSlaveInfo looks for its ESI folder
        /// here.
        /// </summary>
        public static string GetBinaryDirectory()
        {
            var mainModule = Process.GetCurrentProcess().MainModule;
            return Path.GetDirectoryName(mainModule.FileName);
        }
    }
}
