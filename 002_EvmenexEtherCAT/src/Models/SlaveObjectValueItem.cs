using System.Globalization;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// One selectable value of an object: Number with its label Name.
    /// </summary>
    public class SlaveObjectValueItem
    {
        /// <summary>
        /// 值序号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 值描述
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Minimum, Maximum, Default, Mapping, 中的值的转义选项
        /// </summary>
        public NumberStyles NumberStyle { get; set; }
    }
}
