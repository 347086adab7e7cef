/*
 * Shows command and feedback values for the selected slave axis. Each call to UpdateControlStatus
 * uploads four object-dictionary values from the slave through Model.UploadObjectEx. The control
 * word, status word and actual position, speed and torque come directly from the PDO client.
 * Initialize builds one SlaveData per device holding four keys per axis. UpdateDevice looks up the
 * slave's SlaveInformation (si) by product code and version, and the uploads need both. lockObject
 * keeps UpdateDevice from changing the current slave and si in the middle of a run of uploads when
 * the two methods are called from different threads.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Evmenex.EtherCAT.Controller
{
    public class ControlWordStatusWordController
    {
        #region 构造函数

        /// <summary>
        /// 初始化一个<see cref="ControlWordStatusWordController"/>的新实例。
        /// </summary>
        /// <param name="viewModel">界面数据模型</param>
        public ControlWordStatusWordController(ControlWordStatusWordViewModel viewModel, PdoClient client)
        {
            // Only client is checked; a null viewModel is accepted and would fail at the first
            // update.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            pdoClient = client;
            ViewModel = viewModel;

            // Maps slave number to the SlaveData that receives uploaded values.
            dataMap = new Dictionary<int, SlaveData>();
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取或设置界面数据模型。
        /// </summary>
        public ControlWordStatusWordViewModel ViewModel { get; set; }

        /// <summary>
        /// 获取或设置当前从站号。
        /// </summary>
        public int CurrentSlaveNumber { get; set; }

        /// <summary>
        /// 获取或设置当前从站轴号。
        /// </summary>
        public ushort CurrentSlaveAxis { get; set; }

        /// <summary>
        /// 是否允许刷新状态。
        /// </summary>
        public bool EnableRefreshStatue { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// 重置状态字类对象。
        /// </summary>
        public void Initialize(List<EtherCATDevice> devices)
        {
            // Initialize turns refresh back on. The property is public, so other code can pause
            // uploads between calls.
            EnableRefreshStatue = true;
            dataMap.Clear();
            // Reset like the other panels, so the next UpdateDevice fetches si for the new list.
            CurrentSlaveNumber = 0;
            CurrentSlaveAxis = 0;
            foreach (var device in devices)
            {
                // Each axis adds four keys with subindex 0. A device with AxisCount 2 therefore
                // gets 8 keys, four for axis 0 and four for axis 1.
                List<uint> keys = new List<uint>();
                for (int i = 0; i < device.Info.AxisCount; i++)
                {
                    keys.Add(Operation.CreateIndex(0x6062, 0x00, i));
                    keys.Add(Operation.CreateIndex(0x606B, 0x00, i));
                    keys.Add(Operation.CreateIndex(0x6074, 0x00, i));
                    keys.Add(Operation.CreateIndex(0x60F4, 0x00, i));
                }
                var sd = device.Info.CreateData(keys);
                sd.Number = device.Number;
                // A duplicate device number in the list throws here.
                dataMap.Add(device.Number, sd);
            }
        }

        /// <summary>
        /// 用当前状态更新控件。
        /// </summary>
        public void UpdateControlStatus()
        {
            if (!EnableRefreshStatue)
            {
                return;
            }
            lock (lockObject)
            {
                // Uploads happen only for a known slave. The PDO-based fields after the lock are
                // updated either way.
                if (dataMap.ContainsKey(CurrentSlaveNumber))
                {
                    try
                    {
                       
                        var sd = dataMap[CurrentSlaveNumber];
                        uint key;
                        // 位置偏差
                        key = Operation.CreateIndex(0x60F4, 0, CurrentSlaveAxis);
                        // Each value is uploaded only if the slave's object dictionary has that
                        // key for the current axis, so a missing object leaves the previous text
                        // in the view. sd.DataDictionary holds the key only for axes below
                        // AxisCount, as built in Initialize.
                        if (si.ObjectDictionary.ContainsKey(key))
                        {
                            Model.UploadObjectEx(si.ObjectDictionary[key], CurrentSlaveNumber, sd.DataDictionary[key]);
                            ViewModel.PositionOffset = Model.GetValueString(si.ObjectDictionary[key], sd.DataDictionary[key], NumberStyles.Number);
                            // Each upload adds a 2 ms sleep inside the lock. A call that reads all
                            // four values therefore holds the lock for at least 8 ms, and
                            // UpdateDevice waits that long.
                            Thread.Sleep(2);
                        }
                        // 位置命令值
                        key = Operation.CreateIndex(0x6062, 0, CurrentSlaveAxis);
                        if (si.ObjectDictionary.ContainsKey(key))
                        {
                            Model.UploadObjectEx(si.ObjectDictionary[key], CurrentSlaveNumber, sd.DataDictionary[key]);
                            ViewModel.CommandPosition = Model.GetValueString(si.ObjectDictionary[key], sd.DataDictionary[key], NumberStyles.Number);
                            Thread.Sleep(2);
                        }
                        // 速度命令值
                        key = Operation.CreateIndex(0x606B, 0, CurrentSlaveAxis);
                        if (si.ObjectDictionary.ContainsKey(key))
                        {
                            Model.UploadObjectEx(si.ObjectDictionary[key], CurrentSlaveNumber, sd.DataDictionary[key]);
                            ViewModel.CommandSpeed = Model.GetValueString(si.ObjectDictionary[key], sd.DataDictionary[key], NumberStyles.Number);
                            Thread.Sleep(2);
                        }
                        // 扭矩命令值
                        key = Operation.CreateIndex(0x6074, 0, CurrentSlaveAxis);
                        if (si.ObjectDictionary.ContainsKey(key))
                        {
                            Model.UploadObjectEx(si.ObjectDictionary[key], CurrentSlaveNumber, sd.DataDictionary[key]);
                            ViewModel.CommandTorque = Model.GetValueString(si.ObjectDictionary[key], sd.DataDictionary[key], NumberStyles.Number);
                            Thread.Sleep(2);
                        }
                    }
                    catch (AccessViolationException)
                    {
                        // Returning here also skips the PDO-based fields below for this call.
                        return;
                    }
                }
            }
            // 控制字
            ViewModel.ControlWord = string.Format("0x{0:X4}", pdoClient.ControlWordTx);
            // 状态字
            ViewModel.StatusWord = string.Format("0x{0:X4}", pdoClient.StatusWordRx);
            // 实际位置值
            ViewModel.ActualPosition = pdoClient.ActualPositionRx.ToString();
            // 实际速度值
            ViewModel.ActualSpeed = pdoClient.ActualVelocityRx.ToString();
            // 实反馈扭矩值
            ViewModel.ActualTorque = pdoClient.ActualTorqueRx.ToString();
        }

        /// <summary>
        /// 设备选择器选中的设备发生变化时，调用该方法。
        /// </summary>
        public void UpdateDevice(int number, ushort axis)
        {
            // An unchanged selection keeps the existing si, with no new lookup.
            if (CurrentSlaveNumber == number && CurrentSlaveAxis == axis) { return; }
            lock (lockObject)
            {
                CurrentSlaveNumber = number;
                CurrentSlaveAxis = axis;
                // number must be one passed to Initialize, otherwise the lookup throws after the
                // current numbers have already been changed.
                var sd = dataMap[CurrentSlaveNumber];
                var pc = sd.ProductCode;
                var v = sd.Version;
                si = SlaveInformationManager.Default.GetInfo(pc, v);
            }
        }
        #endregion

        #region 字段

        private readonly object lockObject = new object();
        
        private PdoClient pdoClient;

        private Dictionary<int, SlaveData> dataMap;
        /// <summary>
        /// Stays null until the first UpdateDevice that gets past the early return.
        /// </summary>
        private SlaveInformation si;

        #endregion
    }
}
