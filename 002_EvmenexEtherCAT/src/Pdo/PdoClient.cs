/*
 * Keeps per-slave PDO buffers and per-axis state machines for a set of EtherCAT devices, and
 * exposes the selected axis's process data as properties. Initialize builds the structures keyed
 * by device number. UpdateDevice selects a slave and axis and, the first time, seeds its output
 * values from the device. StartRefreshLoop runs Refresh every 20 ms on a multimedia timer; each
 * pass copies a slave's PDOs and then steps every axis machine, which is how actions armed by Run
 * progress.
 */
using Evmenex.EtherCAT.Device;
using System;
using System.Collections.Generic;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.ViewModels;

namespace Evmenex.EtherCAT.Pdo
{

    public class PdoClient
    {
        protected PdoClient()
        {
            slaveList = new List<EtherCATDevice>();
            isLoadedMap = new Dictionary<int, bool[]>();
            stateMap = new Dictionary<int, PdoState>();
            // Stored in a field so the delegate handed to timeSetEvent stays reachable for as long
            // as the native timer may call it.
            timerCallBack = new Interop.TimerCallback(CallBack);
            stateMachine = new Dictionary<int, PdoStateMachine[]>();
        }

        #region 数据属性

        /// <summary>
        /// Getters treat slave number 0 as no selection and return 0 without touching stateMap.
        /// Setters index stateMap directly, so the current number must be one Initialize added, or
        /// they throw KeyNotFoundException.
        /// </summary>
        public ushort ControlWordTx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;

                return stateMap[CurrentSlaveNumber].GetControlWord(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetControlWord(CurrentSlaveAxis, value); }
        }

        public int TargetPositionTx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetTargetPosition(CurrentSlaveAxis);
            }
            set
            {
                stateMap[CurrentSlaveNumber].SetTargetPosition(CurrentSlaveAxis, value);
            }
        }


        public int TargetVelocityTx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetTargetVelocity(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetTargetVelocity(CurrentSlaveAxis, value); }
        }

        public short TargetTorqueTx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetTargetTorque(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetTargetTorque(CurrentSlaveAxis, value); }
        }

        public sbyte ModesOfOperTx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetModesOfOper(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetModesOfOper(CurrentSlaveAxis, value); }
        }

        public ushort StatusWordRx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;

                return stateMap[CurrentSlaveNumber].GetStatusWord(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetStatusWord(CurrentSlaveAxis, value); }
        }

        public sbyte ModesOfOperDispRx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetModesOfOperDisp(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetModesOfOperDisp(CurrentSlaveAxis, value); }
        }

        public int ActualPositionRx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetActualPosition(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetActualPosition(CurrentSlaveAxis, value); }
        }

        public int ActualVelocityRx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetActualVelocity(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetActualVelocity(CurrentSlaveAxis, value); }
        }

        public short ActualTorqueRx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetActualTorque(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetActualTorque(CurrentSlaveAxis, value); }
        }

        public uint DigitalInputsRx
        {
            get
            {
                if (CurrentSlaveNumber == 0)
                    return 0;
                return stateMap[CurrentSlaveNumber].GetDigitalInputs(CurrentSlaveAxis);
            }
            set { stateMap[CurrentSlaveNumber].SetDigitalInputs(CurrentSlaveAxis, value); }
        }
        #endregion

        /// <summary>
        /// Selects the stateMap entry and axis used by every Tx and Rx property and by the short
        /// Run and status overloads. Setting it directly skips the first-use read in UpdateDevice.
        /// </summary>
        public int CurrentSlaveNumber { get; set; }

        public ushort CurrentSlaveAxis { get; set; }

        /// <summary>
        /// Rebuilds everything from scratch and skips devices with null Info, so every listed
        /// device has Info. A repeated Number makes Dictionary.Add throw ArgumentException after
        /// the earlier devices were added. All axis machines of a slave share its one PdoState, and
        /// the factory picks their class from AppProtocol.
        /// </summary>
        public void Initialize(IEnumerable<EtherCATDevice> devices)
        {
            slaveList.Clear();
            isLoadedMap.Clear();
            stateMap.Clear();
            stateMachine.Clear();

            foreach (var d in devices)
            {
                if (d.Info == null)
                    continue;

                int slaveNumber = d.Number;
                int axisCount = d.Info.AxisCount;

                slaveList.Add(d);

                isLoadedMap.Add(slaveNumber, new bool[axisCount]);

                PdoState state = new PdoState(axisCount);
                stateMap.Add(slaveNumber, state);

                var machines = new PdoStateMachine[axisCount];
                for (ushort i = 0; i < axisCount; i++)
                {
                    machines[i] = PdoStateMachineFactory.Create(d.Info.AppProtocol, slaveNumber, i, state);
                }
                stateMachine.Add(slaveNumber, machines);
            }
        }

        /// <summary>
        /// Returns early when the pair is already current, so re-selecting never re-reads. The
        /// selection changes before the reads because the Tx setters below write through
        /// CurrentSlaveNumber and CurrentSlaveAxis. number must come from Initialize and axis must
        /// be below its axis count, or the isLoadedMap lookup throws.
        /// </summary>
        public void UpdateDevice(int number, ushort axis)
        {
            if (CurrentSlaveNumber == number && CurrentSlaveAxis == axis)
                return;

            CurrentSlaveNumber = number;
            CurrentSlaveAxis = axis;

            if (!isLoadedMap[number][axis])
            {
                var device = slaveList.Find(d => d.Number == number);
                if (device == null)
                    return;

                byte[] value = new byte[4];

                // Each axis's objects sit 0x800 above the previous axis's. For axis 2 the control
                // word is 0x6040 + 0x1000 = 0x7040.
                device.ReadEx((ushort)(0x6040 + 0x800 * CurrentSlaveAxis), 0, value, out _);
                ControlWordTx = BitConverter.ToUInt16(value, 0);


                device.ReadEx((ushort)(0x607A + 0x800 * CurrentSlaveAxis), 0, value, out _);
                TargetPositionTx = BitConverter.ToInt32(value, 0);

                device.ReadEx((ushort)(0x60FF + 0x800 * CurrentSlaveAxis), 0, value, out _);
                TargetVelocityTx = BitConverter.ToInt32(value, 0);

                device.ReadEx((ushort)(0x6071 + 0x800 * CurrentSlaveAxis), 0, value, out _);
                TargetTorqueTx = BitConverter.ToInt16(value, 0);

                device.ReadEx((ushort)(0x6060 + 0x800 * CurrentSlaveAxis), 0, value, out _);
                // The byte is tested as 0 to 255, so a negative mode is checked as its unsigned
                // value. Undefined modes fall back to PP (1).
                if (Enum.IsDefined(typeof(MotionSimulatorMode), (int)value[0]))
                {
                    ModesOfOperTx = (sbyte)value[0];
                }
                else
                {
                    ModesOfOperTx = (sbyte)MotionSimulatorMode.PP;
                }

                // Set only after all five reads; later selections of this axis skip the reads and
                // keep whatever the Tx buffer holds.
                isLoadedMap[CurrentSlaveNumber][axis] = true;
            }
        }

        /// <summary>
        /// stopRefresh is checked before each slave, so StopRefreshLoop ends a pass in progress at
        /// the next slave. The copy runs before the machines step, so they act on this pass's
        /// status words.
        /// </summary>
        public void Refresh()
        {
            foreach (var d in slaveList)
            {
                if (stopRefresh)
                    return;

                int slaveNumber = d.Number;

                UpdatePdoState(slaveNumber, stateMap[slaveNumber]);

                foreach (PdoStateMachine m in stateMachine[slaveNumber])
                {
                    m.Do(m.SlaveAxis);
                }
            }
        }

        private void UpdatePdoState(int deviceNumber, PdoState state)
        {
            Interop.ECATMST.ec_copy_pdos(deviceNumber, state.Input, state.Output);
        }

        /// <summary>
        /// Writes 0 to the control word of each faulted axis, waits 20 ms, then writes 0x0080 to
        /// the axes still faulted, so bit 7 goes from 0 to 1 across the two writes. The pause
        /// equals the timer period, which leaves room for a Refresh between them. Info is never
        /// null here because Initialize skipped such devices.
        /// </summary>
        public void ClearAlarm()
        {
            //清除故障
            foreach (var d in slaveList)
            {
                int slaveNumber = d.Number;
                int axisCount = d.Info.AxisCount;
                for (ushort i = 0; i < axisCount; i++)
                {
                    if (IsFault(slaveNumber, i))
                    {
                        stateMap[slaveNumber].SetControlWord(i, 0x0000);
                    }
                }
            }

            System.Threading.Thread.Sleep(20);

            foreach (var d in slaveList)
            {
                int slaveNumber = d.Number;
                int axisCount = d.Info.AxisCount;
                for (ushort i = 0; i < axisCount; i++)
                {
                    if (IsFault(slaveNumber, i))
                    {
                        stateMap[slaveNumber].SetControlWord(i, 0x0080);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the low five status bits with 1 0111: 0x0237 gives 0x17 and true, while 0x0233
        /// gives 0x13 and false. With no selection the status word is 0, which gives false.
        /// </summary>
        public bool IsEnable()
        {
            return (StatusWordRx & 0x1f) == 0x0017;
        }

        public bool IsEnable(int slaveNumber, ushort slaveAxis)
        {
            return (stateMap[slaveNumber].GetStatusWord(slaveAxis) & 0x1f) == 0x0017;
        }

        /// <summary>
        /// The low nibble must be 8: 0x0218 gives true, and 0x021F gives 0xF and false.
        /// </summary>
        public bool IsFault()
        {
            return (StatusWordRx & 0x0f) == 0x0008;
        }

        public bool IsFault(int slaveNumber, ushort slaveAxis)
        {
            return (stateMap[slaveNumber].GetStatusWord(slaveAxis) & 0x0f) == 0x0008;
        }

        public bool IsArriveTarget()
        {
            return (StatusWordRx & (1 << 10)) == (1 << 10);
        }

        /// <summary>
        /// Bit 12 (0x1000) set; the Gmd back-to-zero check waits for this same bit to be clear.
        /// </summary>
        public bool IsCommandTargetZero()
        {
            return (StatusWordRx & (1 << 12)) == (1 << 12);
        }


        /// <summary>
        /// True when bit 5 (0x0020) is clear, so with no selection the zero status word reads as
        /// true.
        /// </summary>
        public bool IsEnmergencyStop()
        {
            return (StatusWordRx & (1 << 5)) == 0;
        }

        /// <summary>
        /// Writes 0x0006 to each enabled axis and calls UpdatePdoState for that slave at once
        /// instead of waiting for Refresh, so the copy happens even while the loop is stopped.
        /// </summary>
        public void DisableAllItem()
        {
            foreach (var d in slaveList)
            {
                int slaveNumber = d.Number;
                for (ushort i = 0; i < d.Info.AxisCount; i++)
                {
                    if (IsEnable(slaveNumber, i))
                    {
                        stateMap[slaveNumber].SetControlWord(i, 0x0006);
                        UpdatePdoState(slaveNumber, stateMap[slaveNumber]);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the 20 ms periodic timer only when timerId is 0, so a repeated call does
        /// nothing. timeSetEvent returns 0 on failure, which leaves a later call free to try again.
        /// </summary>
        public void StartRefreshLoop()
        {
            if (timerId == 0)
            {
                timerId = Interop.Winmm.timeSetEvent(20, 0, timerCallBack, UIntPtr.Zero, (uint)(Interop.fuEvent.TIME_PERIODIC | Interop.fuEvent.TIME_KILL_SYNCHRONOUS));//创建并启动定时器
                stopRefresh = false;
            }
        }

        /// <summary>
        /// Resets timerId so StartRefreshLoop can create a new timer; stopRefresh makes a Refresh
        /// already running return before its next slave.
        /// </summary>
        public void StopRefreshLoop()
        {
            Interop.Winmm.timeKillEvent(timerId);//释放定时器
            timerId = 0;
            stopRefresh = true;
        }


        private void CallBack(uint uTimerID, uint uMsg, UIntPtr dwUser, UIntPtr dw1, UIntPtr dw2)
        {
            Refresh();
        }

        /// <summary>
        /// The short overloads target CurrentSlaveNumber and CurrentSlaveAxis and pass null for the
        /// missing argument or callback.
        /// </summary>
        public void Run(PdoAction action)
        {
            Run(action, null, null);
        }

        public void Run(PdoAction action, object param)
        {
            Run(action, param, null);
        }

        public void Run(PdoAction action, Action<PdoStateMachine> callback)
        {
            Run(action, null, callback);
        }

        public void Run(PdoAction action, object param, Action<PdoStateMachine> callback)
        {
            Run(CurrentSlaveNumber, CurrentSlaveAxis, action, param, callback);
        }

        /// <summary>
        /// Only arms the machine by setting its fields. The work happens on later Refresh passes.
        /// Step and Timeout restart at 0, and Result goes back to None. Action is set last, so the
        /// timer thread never runs it with the previous step or argument.
        /// </summary>
        public void Run(int slaveNumber, ushort slaveAxis, PdoAction action, object param, Action<PdoStateMachine> callback)
        {
            stateMachine[slaveNumber][slaveAxis].Step = 0;
            stateMachine[slaveNumber][slaveAxis].Timeout = 0;
            stateMachine[slaveNumber][slaveAxis].Argument = param;
            stateMachine[slaveNumber][slaveAxis].Result = PdoActionResult.None;
            stateMachine[slaveNumber][slaveAxis].Callback = callback;
            stateMachine[slaveNumber][slaveAxis].Action = action;
        }

        /// <summary>
        /// Single shared instance; the protected constructor makes this the only way to get a
        /// PdoClient outside subclasses.
        /// </summary>
        public static PdoClient Default = new PdoClient();

        List<EtherCATDevice> slaveList;

        /// <summary>
        /// One PdoState per slave, shared by its axes' machines and by the Tx and Rx properties.
        /// </summary>
        Dictionary<int, PdoState> stateMap;

        /// <summary>
        /// Per slave, an array indexed by axis; Run arms these machines and Refresh steps them.
        /// </summary>
        Dictionary<int, PdoStateMachine[]> stateMachine;

        /// <summary>
        /// Per slave, one flag per axis, set once UpdateDevice has seeded that axis's Tx values.
        /// </summary>
        Dictionary<int, bool[]> isLoadedMap;

        uint timerId;

        bool stopRefresh;

        Interop.TimerCallback timerCallBack;

    }
}
