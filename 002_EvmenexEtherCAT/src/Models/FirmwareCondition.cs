/*
 * Record of one firmware entry: product ID, firmware name and type, a minimum and maximum device
 * version, and a description. The constructor fills fixed defaults, so a new instance has
 * ProductID 272, an empty name, type CM and versions 0 to 1 until the caller sets them.
 */
namespace Evmenex.EtherCAT.Models
{
    public class FirmwareCondition
    {
        public FirmwareCondition()
        {
            ProductID = 272;
            FirmwareName = "";
            FirmwareType = FirmwareType.CM;
            DeviceMinimumVersion = 0;
            DeviceMaximumVersion = 1;
            Description = "测试";
        }

        /// <summary>
        /// 产品代码
        /// </summary>
        public uint ProductID { get; set; }

        /// <summary>
        /// 固件名称
        /// </summary>
        public string FirmwareName { get; set; }

        /// <summary>
        /// 控制器类型
        /// </summary>
        public FirmwareType FirmwareType { get; set; }

        /// <summary>
        /// 最低版本
        /// </summary>
        public int DeviceMinimumVersion { get; set; }

        /// <summary>
        /// 最高版本
        /// </summary>
        public int DeviceMaximumVersion { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
}
