namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// Gmd is 2, not 1, so casting 1 gives an undefined value.
    /// </summary>
    public enum AppProtocol
    {
        /// <summary>
        /// 串口数据通信协议
        /// </summary>
        Rs232 = 0,

        /// <summary>
        /// Gmd专用协议
        /// </summary>
        Gmd = 2
    }
}
