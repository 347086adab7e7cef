/*
 * Holds a slave count together with a dictionary of SlaveData keyed by int. Count is set
 * separately, and nothing here keeps it equal to the dictionary's size.
 */
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 从站集合
    /// </summary>
    [Serializable]
    public class SlaveDocument
    {
        /// <summary>
        /// This constructor leaves Data null until it is assigned.
        /// </summary>
        public SlaveDocument()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public SlaveDocument(int count, Dictionary<int, SlaveData> data)
        {
            Count = count;
            Data = data;
        }

        /// <summary>
        /// 从站数量
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 从站集合
        /// </summary>
        public Dictionary<int, SlaveData> Data { get; set; }
    }
}
