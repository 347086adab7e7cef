/*
 * Splits the current slave's 32-bit digital-input PDO word into one boolean per input on the view
 * model. Initialize records the slave numbers from the device list, and UpdateDevice only records
 * the selection. UpdateControlStatus is called from outside. It does nothing for a slave that was
 * not recorded; otherwise it tests one bit per flag against the live DigitalInputsRx value.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.Models;
using Evmenex.EtherCAT.Pdo;
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Controller
{
    public class DigitalInputController
    {
        #region 构造函数

        /// <summary>
        /// 初始化一个<see cref="DigitalInputController"/>的新实例。
        /// </summary>
        /// <param name="viewModel">界面数据模型</param>
        public DigitalInputController(DigitalInputViewModel viewModel, PdoClient client)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            ViewModel = viewModel;
            pdoClient = client;
            slaveCache = new List<int>();
        }

        #endregion

        #region 属性

        /// <summary>
        /// 获取或设置界面数据模型。
        /// </summary>
        public DigitalInputViewModel ViewModel { get; set; }

        /// <summary>
        /// 获取或设置当前从站号。
        /// </summary>
        public int CurrentSlaveNumber { get; set; }

        /// <summary>
        /// 获取或设置当前从站轴号。
        /// </summary>
        public ushort CurrentSlaveAxis { get; set; }

        #endregion

        #region 方法

        /// <summary>
        /// 重置数字量对象。
        /// </summary>
        public void Initialize(IEnumerable<EtherCATDevice> devices)
        {
            // Replaces the recorded numbers with those of the new list. A List allows duplicate
            // numbers, and they do no harm to the Contains check.
            slaveCache.Clear();
            foreach (var device in devices)
            {
                slaveCache.Add(device.Number);
            }
        }

        /// <summary>
        /// 用当前状态更新控件。
        /// </summary>
        public void UpdateControlStatus()
        {
            // Before Initialize, or for a slave outside the list, the view model is left as it
            // was. CurrentSlaveNumber defaults to 0.
            if (!slaveCache.Contains(CurrentSlaveNumber)) { return; }

            // The word is read once, so every flag comes from the same sample. Each flag is true
            // when its mask bit is set. For example, 0x80000001 sets ZSingal and NegativeLimit and
            // clears all other flags.
            uint value = pdoClient.DigitalInputsRx;
            // EXT2
            ViewModel.EXT2 = ((value & 0x08000000) == 0x08000000);
            // Z
            ViewModel.ZSingal = ((value & 0x80000000) == 0x80000000);
            // EXT1
            ViewModel.EXI1 = ((value & 0x04000000) == 0x04000000);
            // BRAKE
            ViewModel.Brake = ((value & 0x02000000) == 0x02000000);
            // IN-POS
            ViewModel.InPlace = ((value & 0x01000000) == 0x01000000);
            // HW-EMERCY-STOP
            ViewModel.EmergencyStop = ((value & 0x00800000) == 0x00800000);
            // EDM
            ViewModel.EDM = ((value & 0x00400000) == 0x00400000);
            // STO2
            ViewModel.STO2 = ((value & 0x00200000) == 0x00200000);
            // STO1
            ViewModel.STO1 = ((value & 0x00100000) == 0x00100000);
            // Origin
            ViewModel.Origin = ((value & 0x00000004) == 0x00000004);
            // 正限位
            ViewModel.PositiveLimit = ((value & 0x00000002) == 0x00000002);
            // 负限位
            ViewModel.NegativeLimit = ((value & 0x00000001) == 0x00000001);
            // IN1 to IN10 sit in bits 4 to 13: IN1 is mask 0x10 and IN10 is mask 0x2000. So
            // 0x00000030 turns on only IN1 and IN2. Bits 3, 14 to 19 and 28 to 30 are not read.
            ViewModel.IN10 = ((value & 0x00002000) == 0x00002000);
            ViewModel.IN9 = ((value & 0x00001000) == 0x00001000);
            ViewModel.IN8 = ((value & 0x00000800) == 0x00000800);
            ViewModel.IN7 = ((value & 0x00000400) == 0x00000400);
            ViewModel.IN6 = ((value & 0x00000200) == 0x00000200);
            ViewModel.IN5 = ((value & 0x00000100) == 0x00000100);
            ViewModel.IN4 = ((value & 0x00000080) == 0x00000080);
            ViewModel.IN3 = ((value & 0x00000040) == 0x00000040);
            ViewModel.IN2 = ((value & 0x00000020) == 0x00000020);
            ViewModel.IN1 = ((value & 0x00000010) == 0x00000010);
        }

        /// <summary>
        /// 设备选择器选中的设备发生变化时，调用该方法。
        /// </summary>
        public void UpdateDevice(int number, ushort axis)
        {
            // This only stores the selection; the slaveCache check happens at the next
            // UpdateControlStatus.
            CurrentSlaveNumber = number;
            CurrentSlaveAxis = axis;
        }
        #endregion

        #region 字段

        private PdoClient pdoClient;
        /// <summary>
        /// 从站号缓存器（用于判断按钮状态）。
        /// </summary>
        private List<int> slaveCache;
        #endregion
    }
}
