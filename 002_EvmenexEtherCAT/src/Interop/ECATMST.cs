/*
 * Declares the managed side of an EtherCAT master: enums for state-machine and slave states,
 * packed PDO structs, and P/Invoke bindings into ecat_master_driver.dll, winmm.dll and user32.dll.
 * Data crosses into the driver through caller-allocated byte arrays and struct arrays that the
 * native code fills or reads, so the structs and parameter types here must match the native
 * declarations byte for byte. SDO calls address one slave by number plus an object index and
 * subindex. The SDO writes report a Ret, while most SDO reads hand back the raw value. Process
 * data is reached either as copied struct arrays through ec_copy_pdos or as a raw pointer through
 * ec_get_pdo. The winmm bindings expose a multimedia timer, and the user32 binding reads the
 * primary screen size.
 */
using System;
using System.Runtime.InteropServices;

namespace Evmenex.EtherCAT.Interop
{
    /// <summary>
    /// 统一状态机状态
    /// </summary>
    public enum EC_SM
    {
        /// <summary>
        /// The values 1, 2, 3, 4 and 8 follow the EtherCAT application-layer state codes, while -1,
        /// 0 and 16 lie outside that set; Models.SlaveStatus repeats the same eight numbers, so a
        /// cast between the two keeps each meaning.
        /// </summary>
        EC_SM_NA = -1,					/* state machine prepare Not Allowed */
        EC_SM_NONE = 0,					/* 清空 */
        EC_STATE_INIT = 1,				/* 初始化 */
        EC_STATE_PRE_OP = 2,			/* 预操作 */
        EC_STATE_BOOT = 3,				/* BOOT */
        EC_STATE_SAFE_OP = 4,			/* 安全操作 */
        EC_STATE_OPER = 8,				/* 操作 */
        EC_SM_ERROR = 16				/* 错误 */
    };

    /// <summary>
    /// 从站状态
    /// </summary>
    public enum SlaveState : ushort
    {
        /// <summary>
        /// Backed by ushort so a 16-bit state value casts in directly; the base states share their
        /// numbers with EC_SM.
        /// </summary>
        Unknow = 0,
        Init = 1,
        PreOperational = 2,
        Boot = 3,
        SafeOperational = 4,
        Operational = 8,
        /// <summary>
        /// Ack is the single bit 0x10 added on top of a base state; the enum has no Flags
        /// attribute, so only the combinations listed below have names.
        /// </summary>
        Ack = 0x10,
        /// <summary>
        /// Each ErrorActive value is its base state plus the 0x10 bit: Init 1 + 16 = 17,
        /// PreOperational 2 + 16 = 18, SafeOperational 4 + 16 = 20, Operational 8 + 16 = 24; Boot
        /// with the bit set (19) has no name and prints as a plain number.
        /// </summary>
        Init_ErrorActive = 17,
        PreOperational_ErrorActive = 18,
        SafeOperational_ErrorActive = 20,
        Operational_ErrorActive = 24,
    }

    /// <summary>
    /// 接收的数据结构体
    /// </summary>
    /// 
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PdoInput
    {
        /// <summary>
        /// 状态字
        /// Drive unit must report operation status (bits)
        /// </summary>        
        public UInt16 statusword;

        /// <summary>
        /// 实际位置
        /// Current instantaneous position of external scale (reference position)
        /// </summary>
        public Int32 actual_position;

        /// <summary>
        /// 实际速度
        /// Actual Velocity
        /// </summary>
        public Int32 actual_velocity;


        /// <summary>
        /// 实际力矩
        /// </summary>
        public Int16 actual_torque;

        /// <summary>
        /// 当前模式
        /// 8 bit Operation Mode Display
        /// </summary>

        public SByte modes_of_oper_disp;

        /// <summary>
        /// 数字输入
        /// Digital inputs
        /// </summary>
        public UInt32 digital_inputs;
    }

    /// <summary>
    /// 发送的数据结构体
    /// </summary>
    /// 
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PdoOutput
    {
        /// <summary>
        /// 控制字
        /// the Drive unit accepts commands (bits)
        /// </summary>
        public UInt16 controlword;

        /// <summary>
        /// 目标位置
        /// Target Position
        /// </summary>
        public Int32 target_position;

        /// <summary>
        /// 目标速度
        /// </summary>
        public Int32 target_velocity;

        /// <summary>
        /// 目标力矩
        /// </summary>
        public Int16 target_torque;

        /// <summary>
        /// 模式
        /// </summary>
        public SByte modes_of_oper;
    }

    /// <summary>
    /// 作为结构体返回 - 便于分支判断
    /// </summary>
    public struct Ret
    {
        /// <summary>
        /// Two 32-bit ints, 8 bytes, returned by value from the driver; structs default to
        /// sequential layout, so the field order here must match the native struct.
        /// </summary>
        public int wkc;
        public int abort_code;
    }

    /// <summary>
    /// Handed to ec_foe_hook as a native function pointer; if the driver keeps that pointer after
    /// the call returns, the managed delegate must stay referenced, or the garbage collector can
    /// free it and a later callback will fail.
    /// </summary>
    public delegate int FoeCallback(UInt16 slaveNumber, int packetNumber, int dataSize);

    /// <summary>
    /// Flags for the eventType of timeSetEvent; TIME_ONESHOT and TIME_CALLBACK_FUNCTION are both 0
    /// and add nothing when OR-ed, so a periodic callback timer is TIME_PERIODIC |
    /// TIME_KILL_SYNCHRONOUS = 0x0101.
    /// </summary>
    [Flags]
    public enum fuEvent : uint
    {
        TIME_ONESHOT = 0,   /* program timer for single event */
        TIME_PERIODIC = 1,
        TIME_CALLBACK_FUNCTION = 0x0000,  /* callback is function */
        TIME_KILL_SYNCHRONOUS = 0x0100  /* this flag prevents out of sync on event */
    }

    /// <summary>
    /// Signature that timeSetEvent calls back on; the callback runs on a thread other than the
    /// caller's, and the delegate must stay referenced for as long as the timer exists.
    /// </summary>
    internal delegate void TimerCallback(uint uTimerID, uint uMsg,
      UIntPtr dwUser, UIntPtr dw1, UIntPtr dw2);


    internal static class Winmm
    {
        /// <summary>
        /// Starts a multimedia timer with msDelay between events and msResolution as the allowed
        /// error; it returns a timer ID, or 0 when no timer was created, and dwUser is handed back
        /// to the callback unchanged.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        public static extern uint timeSetEvent(uint msDelay, uint msResolution,
            TimerCallback handler, UIntPtr dwUser, uint eventType);

        /// <summary>
        /// Stops the timer with the ID that timeSetEvent returned; the callback delegate should
        /// only be released after this call.
        /// </summary>
        [DllImport("winmm.dll", SetLastError = true)]
        public static extern uint timeKillEvent(uint timerEventId);
    }


    internal static class User32
    {
        #region System metrics

        /// <summary>
        /// Only the primary screen's width and height indices are declared, and GetSystemMetrics
        /// returns either value in pixels.
        /// </summary>
        public enum SystemMetrics
        {
            /// <summary>
            /// The width of the screen of the primary display monitor, in pixels.
            /// </summary>
            SM_CXSCREEN = 0,

            /// <summary>
            /// The height of the screen of the primary display monitor, in pixels.
            /// </summary>
            SM_CYSCREEN = 1,
        }
        #endregion

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SystemMetrics sm);
    }


    /// <summary>
    /// Holds no state of its own, so whatever call order the driver needs has to be kept by the
    /// callers; every binding uses StdCall.
    /// </summary>
    internal static class ECATMST
    {
        /// <summary>
        /// Only the array pointer is passed, with no size, so the caller must allocate buf large
        /// enough before the call.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void GetNetworkAdapter(byte[] buf);      

        /// <summary>
        /// Writes size bytes from buf to object idx:subidx on the numbered slave and reports the
        /// outcome in Ret.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteString(int slave_number, UInt16 idx, byte subidx, byte[] buf, int size);

        /// <summary>
        /// Reads into buf with size passed as the limit; it returns void, so this read yields no
        /// Ret or abort code.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void SdoReadString(int slave_number, UInt16 idx, byte subidx, byte[] buf, int size);

        /// <summary>
        /// The typed SDO pairs below follow one pattern: each write takes the value and returns
        /// Ret, and each read returns just the value with no Ret.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteUInt32(int slave_number, UInt16 index, byte subindex, UInt32 value);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 SdoReadUInt32(int slave_number, UInt16 index, byte subindex);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteInt32(int slave_number, UInt16 index, byte subindex, Int32 value);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int32 SdoReadInt32(int slave_number, UInt16 index, byte subindex);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteUInt16(int slave_number, UInt16 index, byte subindex, UInt16 value);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 SdoReadUInt16(int slave_number, UInt16 index, byte subindex);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteInt16(int slave_number, UInt16 index, byte subindex, Int16 value);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Int16 SdoReadInt16(int slave_number, UInt16 index, byte subindex);

        /// <summary>
        /// The 8-bit variants use byte for unsigned and sbyte for signed, matching 1-byte native
        /// types.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteUInt8(int slave_number, UInt16 index, byte subindex, byte value);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern byte SdoReadUInt8(int slave_number, UInt16 index, byte subindex);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret SdoWriteInt8(int slave_number, UInt16 index, byte subindex, sbyte value);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern sbyte SdoReadInt8(int slave_number, UInt16 index, byte subindex);

        //ecat API        


        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ec_connect_extern(int slave_number, int network_adapter_number, byte[] buf);

        /// <summary>
        /// Takes no slave number, so it acts on the driver as a whole rather than on one slave.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ec_disconnect_extern();

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_send_recieve_processdata_extern();



        /// <summary>
        /// The native int result is read as EC_SM because that enum is int-backed; a value outside
        /// the eight named ones still comes through as a plain number.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern EC_SM ec_sm_request_state_extern(int slave_number, EC_SM req_state);

        /// <summary>
        /// A separate entry for the boot request that takes only the slave number and returns EC_SM
        /// like the general request.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern EC_SM ec_sm_request_state_boot_extern(int slave_number);



        /// <summary>
        /// Boolean with no MarshalAs is read as a 4-byte Win32 BOOL, so the native function must
        /// return a 32-bit value.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean ec_close_socket();


        /// <summary>
        /// With no CharSet set, both strings marshal as ANSI; packetNumber is a raw pointer the
        /// caller supplies, and the outcome comes back as Ret.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret foe_fw_update(int sln, string fw_full_file_path, string fw_file_name, UInt32 password, IntPtr packetNumber);

        /// <summary>
        /// Registers the FoeCallback delegate with the driver, so the keep-alive rule on that
        /// delegate applies here.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_foe_hook(FoeCallback callback);

        /// <summary>
        /// Takes an adapter number and a caller-allocated buffer with no size passed, and returns
        /// an int from the driver.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ScanForEcDevices(int num_network_adapter, byte[] buf);

        /// <summary>
        /// With Pack = 1 and no padding, each PdoInput takes 2+4+4+2+1+4 = 17 bytes and each
        /// PdoOutput 2+4+4+2+1 = 13 bytes, and array elements follow at those strides; [In, Out]
        /// copies the native changes back into the managed arrays, and a field order or width that
        /// differs from the native layout shifts every later field and element.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void ec_copy_pdos(int slave_number, [In, Out] PdoInput[] inputs, [In, Out] PdoOutput[] outputs);

        /// <summary>
        /// pdo_direction marshals as a 4-byte BOOL; it takes the same slave number and direction
        /// flag as ec_get_pdo.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 ec_get_pdo_length(int slave_number, bool pdo_direction);

        /// <summary>
        /// Returns an unmanaged pointer rather than a copy, so reading it needs Marshal.Copy or
        /// similar, and that memory is not tracked by the garbage collector.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ec_get_pdo(int slave_number, bool pdo_direction);

        /// <summary>
        /// buf is caller-allocated and receives the requested item, while the UInt16 result comes
        /// straight from the driver.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern UInt16 ec_GetSlvInfo(int slave_number, DeviceInfoParam param_number, byte[] buf);

        /// <summary>
        /// size goes by ref, so the driver can write a new value back into the caller's variable.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_read_via_SDO(int slave_number, UInt16 index, byte subIndex, ref int size, byte[] buf);

        /// <summary>
        /// size goes by value here; only the read can write it back.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_write_via_SDO(int slave_number, UInt16 index, byte subIndex, int size, byte[] buf);

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_slaves_state();

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_send_processdata_extern();

        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ec_receive_processdata_extern();

        /// <summary>
        /// EntryPoint repeats the method name, and SetLastError lets callers read the Win32 error
        /// through Marshal.GetLastWin32Error; index and subIndex are int here, wider than the
        /// UInt16 and byte of ec_read_via_SDO, and the outcome is a Ret.
        /// </summary>
        [DllImport("ecat_master_driver.dll", EntryPoint = "ec_read_via_SDO_ex", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Ret ec_read_via_SDO_ex(int slaveNumber, int index, int subIndex, ref int size, byte[] buf);

        /// <summary>
        /// Takes the same widened int index and subIndex as the read, but has no SetLastError, so
        /// Marshal.GetLastWin32Error carries nothing from this call.
        /// </summary>
        [DllImport("ecat_master_driver.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern Ret ec_write_via_SDO_ex(int slaveNumber, int index, int subIndex, int size, byte[] buf);


    }


}
