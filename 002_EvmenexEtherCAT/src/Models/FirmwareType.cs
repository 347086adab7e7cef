namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// C1 takes the implicit value 1; CM is the default.
    /// </summary>
    public enum FirmwareType
    {
        /// <summary>
        /// 导轨型固件
        /// </summary>
        CM = 0,

        /// <summary>
        /// 模组型固件
        /// </summary>
        C1
    }
}
