using System;
using System.Collections.Generic;
using System.IO;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 子站分组
    /// </summary>
    public class SlaveGroup : IEquatable<SlaveGroup>
    {
        /// <summary>
        /// 初始化 <see cref="SlaveGroup"/> 类的新实例。
        /// </summary>
        public SlaveGroup()
            : this("未定义", "未定义")
        {

        }

        /// <summary>
        /// 初始化 <see cref="SlaveGroup"/> 类的新实例。
        /// </summary>
        /// <param name="type">类型名称.</param>
        /// <param name="name">组名称.</param>
        public SlaveGroup(string type, string name)
        {
            // Both parts must be non-null because GetHashCode and ToString use them directly. The
            // parameterless constructor supplies one fixed default text for both.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            this.Type = type;
            this.Name = name;
        }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 组名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Determines the specified object specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified object specified object is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Only another SlaveGroup can be equal. Any other type gives false instead of
            // throwing.
            var other = obj as SlaveGroup;
            return (other != null) && Equals(other);
        }

        /// <summary>
        /// 返回此实例的哈希代码。
        /// </summary>
        /// <returns>一个 32 位有符号整数，它是此实例的哈希代码。</returns>
        public override int GetHashCode()
        {
            // Groups that are equal by Type and Name get the same hash. Both strings must be
            // non-null here.
            return Type.GetHashCode() ^ Name.GetHashCode();
        }

        #region IEquatable 成员

        /// <summary>
        /// 指示当前对象是否等于同一类型的另一个对象。
        /// </summary>
        /// <param name="group">要比较的组。</param>
        /// <returns>
        /// 如果当前对象等于 <paramref name="group"/> 参数，则为 true，否则为 false。
        /// </returns>
        public bool Equals(SlaveGroup group)
        {
            if (group == null)
            {
                return false;
            }
            // This is an ordinal, case-sensitive string comparison, so "Servo" and "servo" are
            // different groups.
            return Type == group.Type && Name == group.Name;
        }

        /// <summary>
        /// 返回表示当前对象的字符串
        /// </summary>
        /// <returns>
        /// 表示当前对象的字符串
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}:{1}", Type, Name);
        }

        #endregion

        #region 操作符重载

        /// <summary>
        /// 判定组是否相等.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns></returns>
        public static bool operator ==(SlaveGroup v1, SlaveGroup v2)
        {
            // Casting to object stops this operator from calling itself. Object.Equals returns
            // true only when both sides are null.
            if ((object)v1 == null || (object)v2 == null)
            {
                return Object.Equals(v1, v2);
            }

            return v1.Equals(v2);
        }

        /// <summary>
        /// 判定组是否不相等.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns></returns>
        public static bool operator !=(SlaveGroup v1, SlaveGroup v2)
        {
            // Same null handling as ==, negated: one null side gives true, two null sides give
            // false.
            if ((object)v1 == null || (object)v2 == null)
            {
                return !Object.Equals(v1, v2);
            }
            else
            {
                return !v1.Equals(v2);
            }
        }

        #endregion
    }

    /// <summary> 
    /// 设备信息
    /// </summary>
    public class SlaveInformation
    {
        /// <summary>
        /// Records, per 0x1000-wide index block, whether ObjectDictionary has any object in that
        /// block. Entries are filled on first query and kept for the life of the instance.
        /// </summary>
        private Dictionary<int, bool> blockCache = new Dictionary<int, bool>();

        /// <summary>
        /// 初始化 <see cref="SlaveInformation"/> class.
        /// </summary>
        public SlaveInformation()
        {
        }

        /// <summary>
        /// Gets or sets the groupt info.
        /// </summary>
        /// <value>The groupt info.</value>
        public SlaveGroup Group { get; set; }

        /// <summary>
        /// Gets or Sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets the product code.
        /// </summary>
        /// <value>The product code.</value>
        public uint ProductCode { get; set; }

        /// <summary> 
        /// Gets the axis count.
        /// </summary>
        /// <value>The axis count.</value>
        public int AxisCount { get; set; } = 1;

        /// <summary>
        /// Gets the object dictionary.
        /// </summary>
        /// <value>The object dictionary.</value>
        public Dictionary<uint, SlaveObject> ObjectDictionary { get; } = new Dictionary<uint, SlaveObject>();

        /// <summary>
        /// Gets or Sets the version.
        /// </summary>
        /// <value>The version.</value>
        public SlaveVersion Version { get; set; }

        /// <summary>
        /// Gets or Sets the foe frame length.
        /// </summary>
        /// <value>The foe frame length.</value>
        public int FOEFrameLength { get; set; }

        /// <summary>
        /// Gets or Sets a value indicating whether this instance is support boot.
        /// </summary>
        /// <value><c>true</c> if this instance is support boot; otherwise, <c>false</c>.</value>
        public bool IsSupportBoot { get; set; }

        /// <summary>
        /// Gets or Sets the APP protocol.
        /// </summary>
        /// <value>The APP protocol.</value>
        public AppProtocol AppProtocol { get; set; }

        /// <summary>
        /// Contains the block.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public bool ContainBlock(int index)
        {
            // Example: index 0x6041 / 0x1000 = 6, so it falls in block 6 (0x6000–0x6FFF).
            int block = index / 0x1000;
            if (blockCache.ContainsKey(block))
            {
                return blockCache[block];
            }

            // SearchBlock always writes an entry for the block, so the lookup after it cannot
            // miss.
            SearchBlock(block);
            return blockCache[block];
        }

        private void SearchBlock(int block)
        {
            // Defaults to false, so an empty dictionary or a block with no objects still gets a
            // cached answer.
            blockCache[block] = false;
            foreach (var item in ObjectDictionary.Values)
            {
                if (item.Index / 0x1000 == block)
                {
                    blockCache[block] = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Prints to the specified file.
        /// </summary>
        /// <param name="file">The file.</param>
        public void Print(string file)
        {
            // Overwrites the file. Each line is hex index, hex subindex and name, for example
            // "6041,0,<name>".
            using (var sw = new StreamWriter(file))
            {
                foreach (var item in ObjectDictionary.Values)
                {
                    sw.WriteLine("{0:X},{1:X},{2}", item.Index, item.SubIndex, item.Name);
                }
            }
        }

        /// <summary>
        /// Creates the data.
        /// </summary>
        /// <returns></returns>
        public SlaveData CreateData()
        {
            // Each object gets a zero-filled buffer of its declared Length, keyed by
            // Operation.CreateIndex of its index and subindex.
            var data = new SlaveData();
            data.Number = -1;
            data.ProductCode = this.ProductCode;
            data.Version = this.Version;
            foreach (var item in ObjectDictionary.Values)
            {
                // Add throws if two objects produce the same key.
                data.DataDictionary.Add(Evmenex.EtherCAT.Operation.CreateIndex(item.Index, item.SubIndex), new byte[item.Length]);
            }

            return data;
        }

        /// <summary>
        /// Creates the data.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public SlaveData CreateData(List<uint> keys)
        {
            var data = new SlaveData();
            data.Number = -1;
            data.ProductCode = this.ProductCode;
            data.Version = this.Version;
            // Keys not in ObjectDictionary are skipped silently. The same key twice in the list
            // makes Add throw.
            foreach (var key in keys)
            {
                if (ObjectDictionary.ContainsKey(key))
                {
                    data.DataDictionary.Add(key, new byte[ObjectDictionary[key].Length]);
                }
            }

            return data;
        }

        /// <summary>
        /// Gets the index range of one axis.
        /// </summary>
        /// <param name="baseIndex">The base index.</param>
        /// <returns></returns>
        public int GetAxisRange(int baseIndex)
        {
            // Gmd devices ignore AxisCount. They use 0x80 for indices 0x2000–0x5FFF and 0x800
            // everywhere else.
            if (AppProtocol == AppProtocol.Gmd)
            {
                if (baseIndex >= 0x2000 && baseIndex < 0x6000)
                {
                    return 0x80;
                }

                return 0x800;

            }

            // A single axis has no per-axis span and returns 0.
            if (AxisCount == 1)
            {
                return 0;
            }
            else if (AxisCount == 2)
            {
                return 0x800;
            }
            else if (AxisCount > 2)
            {
                // With three or more axes, only the 0x5000–0x5FFF area uses the narrower 0x80
                // span.
                if (baseIndex >= 0x5000 && baseIndex < 0x6000)
                {
                    return 0x80;
                }

                return 0x800;
            }

            // An AxisCount of zero or less falls through to 0, like a single axis.
            return 0;
        }
    }
}
