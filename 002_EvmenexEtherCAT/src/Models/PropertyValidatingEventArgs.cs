using System;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 属性验证EventArgs
    /// </summary>
    public class PropertyValidatingEventArgs : EventArgs
    {
        /// <summary>
        /// <see cref="PropertyValidatingEventArgs"/> 类的新实例。
        /// </summary>
        /// <param name="propertyName">属性名称.</param>
        /// <param name="newValue">改变的值.</param>
        public PropertyValidatingEventArgs(string propertyName, object newValue)
        {
            PropertyName = propertyName;
            NewValue = newValue;
            // Starts as not cancelled. A PropertyValidating handler sets CancelChanged to reject
            // NewValue. All handlers share this one instance, so the last value written decides.
            CancelChanged = false;
        }

        /// <summary>
        /// 获取或设置属性名称
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// 获取或设置改变的值
        /// </summary>
        public object NewValue { get; set; }

        /// <summary>
        /// 获取或设置是否取消改变.
        /// </summary>
        public bool CancelChanged { get; set; }
    }
}
