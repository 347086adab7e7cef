using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 从站模型
    /// </summary>
    [Serializable]
    public class SlaveData
    {
        /// <summary>
        /// 从站号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public uint ProductCode { get; set; }

        /// <summary>
        /// 数据集合
        /// </summary>
        public Dictionary<uint, byte[]> DataDictionary { get; } = new Dictionary<uint, byte[]>();

        /// <summary>
        /// 从站版本号
        /// </summary>
        public SlaveVersion Version { get; set; }
    }
}
