namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 文件里记录的对象
    /// </summary>
    public class UserParameter
    {
        /// <summary>
        /// 对象
        /// </summary>
        public SlaveObject Object { get; set; }

        /// <summary>
        /// 对象索引
        /// </summary>
        public SlaveIndex Index { get; set; }

        /// <summary>
        /// 用户名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 用户值
        /// </summary>
        public UserValue Value { get; set; }

        /// <summary>
        /// 值单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Remark { get; set; }
    }
}
