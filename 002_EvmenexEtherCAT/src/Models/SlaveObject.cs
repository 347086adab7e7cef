/*
 * Describes an object by index and subindex, with text metadata, a list of value items and a list
 * of correlated object indexes. Both lists start empty, IsSupport starts true and the other flags
 * start false.
 */
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.Models
{
    public class SlaveObject
    {
        /// <summary>
        /// Empty is one shared instance, so any change made through it is seen by every reader of
        /// SlaveObject.Empty.
        /// </summary>
        public static SlaveObject Empty = new SlaveObject();

        public bool IsSupport { get; set; } = true;

        /// <summary>
        /// 具体对象值选项
        /// </summary>
        public List<SlaveObjectValueItem> ValueItems { get; set; } = new List<SlaveObjectValueItem>();

        /// <summary>
        /// 依赖对象索引
        /// </summary>
        public List<SlaveIndex> CorrelateObjects { get; set; } = new List<SlaveIndex>();

        public SlaveObject() { }

        public ushort Index { get; set; }

        public byte SubIndex { get; set; }

        public int Length { get; set; }

        public string DataType { get; set; }

        public string Name { get; set; }

        public string Minimum { get; set; }

        public string Maximum { get; set; }

        public string Default { get; set; }

        public string Unit { get; set; }

        public string Access { get; set; }

        public string Mapping { get; set; }

        public string Remark { get; set; }

        public string ForceType { get; set; }

        public bool IsReadOnly { get; set; }

        /// <summary>
        /// 字符串转义选项
        /// </summary>
        public System.Globalization.NumberStyles NumberStyle { get; set; }

        public bool Visible { get;set; }


    }
}
