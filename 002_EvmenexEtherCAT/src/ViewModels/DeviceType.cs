namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// The default value is Driver.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// 驱动
        /// </summary>
        Driver = 0,

        /// <summary>
        /// 轴
        /// </summary>
        Axis = 1
    }
}
