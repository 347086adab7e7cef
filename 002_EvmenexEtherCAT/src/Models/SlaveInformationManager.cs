using System.Collections.Generic;
using System.Linq;
using Evmenex.EtherCAT.Properties;
using System;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 从站设备管理器
    /// </summary>
    public class SlaveInformationManager
    {
        #region 门框槛

        /// <summary>
        /// One shared instance. The constructor is protected, so callers go through Default.
        /// </summary>
        static SlaveInformationManager defaultInstance = new SlaveInformationManager();
        /// <summary>
        /// Maps product code plus version to a description. slaveProductCodeCache holds each
        /// product code once for quick presence checks. The two must be cleared and filled
        /// together.
        /// </summary>
        protected readonly Dictionary<SlaveKey, SlaveInformation> slaveInforamtionMap = new Dictionary<SlaveKey, SlaveInformation>();
        protected readonly List<uint> slaveProductCodeCache = new List<uint>();

        protected SlaveInformationManager()
        {
            StrickMatch = false;
        }

        /// <summary>
        /// Gets the default.
        /// </summary>
        /// <value>The default.</value>
        public static SlaveInformationManager Default => defaultInstance;
        /// <summary>
        /// When true, lookups need a matching version. When false, a known product code is enough,
        /// and GetInfo falls back to the nearest driver version. Reload overwrites this from
        /// settings.
        /// </summary>
        public bool StrickMatch { get; set; }

        /// <summary>
        /// Slaves the key.
        /// </summary>
        public class SlaveKey : IEquatable<SlaveKey>
        {
            /// <summary>
            /// 初始化 <see cref="SlaveKey"/> class.
            /// </summary>
            /// <param name="productCode">The product code.</param>
            /// <param name="version">The version.</param>
            public SlaveKey(uint productCode, SlaveVersion version)
            {
                ProductCode = productCode;
                Version = version;
            }

            /// <summary>
            /// 获取或设置产品代码.
            /// </summary>
            /// <value>The product code.</value>
            public uint ProductCode { get; set; }

            /// <summary>
            /// 获取或设置版本.
            /// </summary>
            /// <value>The version.</value>
            public SlaveVersion Version { get; set; }

            #region IEquatable 成员

            /// <summary>
            /// 指示当前对象是否等于同一类型的另一个对象。
            /// </summary>
            /// <param name="value">对象。</param>
            /// <returns>
            /// 如果当前对象等于 <paramref name="value"/> 参数，则为 true，否则为 false。
            /// </returns>
            public bool Equals(SlaveKey value)
            {
                // FPGAVersion -1 on either side acts as a wildcard. Only the product code,
                // DriverVersion and CommVersion are compared.
                if (Version.FPGAVersion == -1 || value.Version.FPGAVersion == -1)
                {
                    return ProductCode == value.ProductCode && Version.DriverVersion == value.Version.DriverVersion && Version.CommVersion == value.Version.CommVersion;
                }

                // Without a wildcard, the versions are compared with SlaveVersion's == operator.
                return ProductCode == value.ProductCode && Version == value.Version;
            }

            /// <summary>
            /// Determines the specified obj is equals.
            /// </summary>
            /// <param name="obj">The obj.</param>
            /// <returns>
            ///   <c>true</c> if the specified obj is equals; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                var key = obj as SlaveKey;
                return key != null && Equals(key);
            }
            #endregion

            /// <summary>
            /// 返回此实例的哈希代码。
            /// </summary>
            /// <returns>一个 32 位有符号整数，它是此实例的哈希代码。</returns>
            public override int GetHashCode()
            {
                return (int)((uint)Version.GetHashCode() ^ ProductCode);
            }

            /// <summary>
            /// 返回表示当前对象的字符串
            /// </summary>
            /// <returns>
            /// 表示当前对象的字符串
            /// </returns>
            public override string ToString()
            {
                // Example: product code 0x1A2B prints as "1A2B" followed by the version text.
                return string.Format("{0:X} {1}", ProductCode, Version);
            }
        }

        /// <summary>
        /// 加载设备信息
        /// </summary>
        public void Reload()
        {
            // Rebuilds from scratch. Both collections are cleared first so they stay in step.
            Clear();

            foreach (var slaveInfo in Evmenex.EtherCAT.Operation.GetAllSlaveInfo())
            {
                var key = new SlaveKey(slaveInfo.ProductCode, slaveInfo.Version);
                // The first description for a key wins. Later duplicates are dropped, whereas Add
                // would throw on them.
                if (!slaveInforamtionMap.ContainsKey(key))
                {
                    slaveInforamtionMap.Add(key, slaveInfo);
                    if (!slaveProductCodeCache.Contains(slaveInfo.ProductCode))
                    {
                        slaveProductCodeCache.Add(slaveInfo.ProductCode);
                    }
                }
            }

            // Assigned after loading, so the stored setting replaces any value set earlier.
            StrickMatch = Settings.Default.IsStrickMatch;
        }

        /// <summary>
        /// 添加一个子站设备信息
        /// </summary>
        /// <param name="slaveInfo">The slave info.</param>
        public void Add(SlaveInformation slaveInfo)
        {
            // A duplicate key throws here. The product code joins the cache as in Reload.
            slaveInforamtionMap.Add(new SlaveKey(slaveInfo.ProductCode, slaveInfo.Version), slaveInfo);
            if (!slaveProductCodeCache.Contains(slaveInfo.ProductCode))
            {
                slaveProductCodeCache.Add(slaveInfo.ProductCode);
            }
        }

        /// <summary>
        /// 获取所有的子站设备信息
        /// </summary>
        public IEnumerable<SlaveInformation> GetInfos()
        {
            return slaveInforamtionMap.Values;
        }

        /// <summary>
        /// Gets the duplicate infos.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SlaveInformation> GetDuplicateInfos()
        {
            // Yields the first description of each product code, in dictionary enumeration order,
            // so each product appears once.
            var productCodes = new List<uint>();
            foreach (var item in slaveInforamtionMap.Values)
            {
                if (!productCodes.Contains(item.ProductCode))
                {
                    productCodes.Add(item.ProductCode);
                    yield return item;
                }
            }

            yield break;
        }

        /// <summary>
        /// Contains the product code.
        /// </summary>
        /// <param name="productCode">The product code.</param>
        public bool ContainProductCode(uint productCode)
        {
            return slaveProductCodeCache.Contains(productCode);
        }

        /// <summary>
        /// Contains the version.
        /// </summary>
        /// <param name="productCode">The product code.</param>
        /// <param name="version">The version.</param>
        public bool ContainVersion(uint productCode, SlaveVersion version)
        {
            var key = new SlaveKey(productCode, version);
            // Scans with Equals instead of ContainsKey, so the FPGA wildcard in SlaveKey.Equals
            // applies whatever the hash codes are.
            foreach (var item in slaveInforamtionMap.Keys)
            {
                if (item.Equals(key))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Contains the specified product code.
        /// </summary>
        /// <param name="productCode">The product code.</param>
        /// <param name="verison">The verison.</param>
        /// <returns></returns>
        public bool Contain(uint productCode, SlaveVersion verison)
        {
            if (StrickMatch)
            {
                return ContainVersion(productCode, verison);
            }

            return slaveProductCodeCache.Contains(productCode);
        }

        /// <summary>
        /// 获取子站设备名称
        /// </summary>
        /// <param name="productCode">The product code.</param>
        public string GetName(uint productCode)
        {
            SlaveKey key = null;
            // Takes the first key with this product code. When several versions exist, which name
            // comes back depends on dictionary order. Unknown codes give an empty string.
            foreach (var item in slaveInforamtionMap.Keys)
            {
                if (item.ProductCode == productCode)
                {
                    key = item;
                    break;
                }
            }

            if (key == null)
            {
                return string.Empty;
            }

            return slaveInforamtionMap[key].Name;
        }

        /// <summary>
        /// 获取子站设备轴个数
        /// </summary>
        /// <param name="productCode">The product code.</param>
        public int GetAxisCount(uint productCode)
        {
            SlaveKey key = null;
            foreach (var item in slaveInforamtionMap.Keys)
            {
                if (item.ProductCode == productCode)
                {
                    key = item;
                    break;
                }
            }

            if (key == null)
            {
                // Unknown product codes count as single-axis devices.
                return 1;
            }

            return slaveInforamtionMap[key].AxisCount;
        }

        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <returns></returns>
        public SlaveInformation GetInfo(uint productCode, SlaveVersion version)
        {
            var key = new SlaveKey(productCode, version);

            // An exact match is tried first, by scanning so the FPGA wildcard applies.
            foreach (var item in slaveInforamtionMap.Keys)
            {
                if (item.Equals(key))
                {
                    return slaveInforamtionMap[item];
                }
            }

            // In strict mode a missing version is never replaced by a neighbour.
            if (StrickMatch)
            {
                return null;
            }

            //查询绝对差最小的那个
            var versions = from s in slaveInforamtionMap.Keys
                           where s.ProductCode == productCode
                           select s.Version;

            SlaveVersion targetVer = null;
            int minDistance = int.MaxValue;

            // Picks the stored version with the smallest DriverVersion distance, and the first one
            // enumerated wins a tie. Example: stored 10 and 14, asked for 13, gives 14.
            foreach (var ver in versions)
            {
                var abs = Math.Abs(ver.DriverVersion - version.DriverVersion);
                if (abs < minDistance)
                {
                    minDistance = abs;
                    targetVer = ver;
                }
            }

            // minDistance is still int.MaxValue only when the product code has no stored version
            // at all.
            if (minDistance == int.MaxValue)
            {
                return null;
            }

            key = new SlaveKey(productCode, targetVer);
            return slaveInforamtionMap[key];
        }

        /// <summary>
        /// 获取子站设备信息
        /// </summary>
        /// <param name="productCode">设备代码</param>
        /// <param name="version">The version.</param>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        public SlaveObject GetObject(uint productCode, SlaveVersion version, ushort index, byte subIndex)
        {
            // The index goes into the high 16 bits and the subindex into the low byte. Example:
            // 0x6041 sub 0 gives 0x60410000.
            var key = ((uint)index << 16) | ((uint)subIndex & 0xff);
            var prodKey = new SlaveKey(productCode, version);
            // Uses the hashed lookup only, with no wildcard scan or nearest-version fallback. No
            // match returns SlaveObject.Empty, not null.
            if (slaveInforamtionMap.ContainsKey(prodKey))
            {
                if (slaveInforamtionMap[prodKey].ObjectDictionary.ContainsKey(key))
                {
                    return slaveInforamtionMap[prodKey].ObjectDictionary[key];
                }
            }

            return SlaveObject.Empty;
        }

        /// <summary>
        /// 获取指定的设备的所有版本
        /// </summary>
        /// <value>The dictionary.</value>
        public IEnumerable<SlaveVersion> GetVersions(uint productCode)
        {
            // Returns clones, so callers cannot change the versions held inside the map's keys.
            // The query runs lazily and reflects the map at enumeration time.
            return from k in slaveInforamtionMap.Keys
                   where k.ProductCode == productCode
                   select (SlaveVersion)k.Version.Clone();
        }

        /// <summary>
        /// 清空信息数据
        /// </summary>
        public void Clear()
        {
            // Both collections are cleared together to keep them consistent.
            slaveInforamtionMap.Clear();
            slaveProductCodeCache.Clear();
        }
        #endregion
    }
}
