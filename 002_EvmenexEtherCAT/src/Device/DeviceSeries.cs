namespace Evmenex.EtherCAT.Device
{
    /// <summary>
    /// EtherCAT设备系列：定义设备所属的产品系列
    /// </summary>
    public enum DeviceSeries
    {
        /// <summary>
        /// 未知系列
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// LSED 系列 - 开环步进驱动器
        /// </summary>
        OpenLoopStep = 1,

        /// <summary>
        /// LSEC 系列 - 闭环步进驱动器
        /// </summary>
        CloseLoopStep = 2,

        /// <summary>
        /// LSES 系列 - 高压伺服驱动器
        /// </summary>
        HighVoltagServo = 3,

        /// <summary>
        /// LSEL 系列 - 低压伺服驱动器
        /// </summary>
        LowVoltagServo = 4
    }

    /// <summary>
    /// One drive on the bus, located by Number. Object access takes a 16-bit index and an 8-bit
    /// sub-index, so a sub-index above 255 cannot be passed.
    /// </summary>
    public interface ISubDevice
    {
        /// <summary>
        /// 轴号：EtherCAT主站通过这个值来定位子设备，0表示第一个驱动器，1表示第二个驱动器
        /// </summary>
        /// <remarks>
        /// 轴号 <see langword="0"/>：表示主卡模式/4轴一体机的第一个轴/4轴盒子的1通道/5轴盒子的1通道，从<see langword="0"/>依次累加到<see langword="15"/>
        /// </remarks>
        int Number { get; }

        /// <summary>
        /// 保存参数
        /// </summary>
        bool SaveParameter();

        /// <summary>
        /// The result of a save is queried by its own call, separate from the bool that
        /// SaveParameter returns.
        /// </summary>
        bool IsSavedSuccessfully();

        bool RestoreParameter();

        /// <summary>
        /// Pairs with RestoreParameter as IsSavedSuccessfully pairs with SaveParameter.
        /// </summary>
        bool IsRestoredSuccessfully();

        /// <summary>
        /// 保存参数
        /// </summary>
        /// <param name="timeout">超时时间:ms</param>
        /// <param name="token">取消令牌</param>
        bool SaveParameter(int timeout, System.Threading.CancellationToken token);

        /// <summary>
        /// 写入32位整数
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">写入值</param>
        SdoResponse WriteInt32(ushort index, byte subIndex, int value);

        /// <summary>
        /// 读取32位整数
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="subIndex">子索引</param>
        /// <param name="value">读取值</param>
        SdoResponse ReadInt32(ushort index, byte subIndex, out int value);
    }
}
