namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// 数值编辑框的显示格式
    /// </summary>
    public enum NumericFormate
    {
        /// <summary>
        /// 十进制
        /// </summary>
        Dec = 0,

        /// <summary>
        /// 十六进制，允许0x前缀，不区分大小写
        /// </summary>
        Hex = 1
    }
}
