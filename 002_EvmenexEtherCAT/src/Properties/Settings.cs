namespace Evmenex.EtherCAT.Properties
{
    /// <summary>
    /// 应用程序设置
    /// </summary>
    internal sealed class Settings
    {
        /// <summary>
        /// 默认设置
        /// </summary>
        public static Settings Default { get; } = new Settings();

        /// <summary>
        /// 扫描从站的最大尝试次数
        /// </summary>
        public int ConnectMaxTries { get; } = 3;

        /// <summary>
        /// 设备描述是否严格匹配版本号
        /// </summary>
        public bool IsStrickMatch { get; } = false;

        /// <summary>
        /// 同时进行固件升级的最大从站数
        /// </summary>
        public int MaxFOEUpdate { get; } = 4;
    }
}
