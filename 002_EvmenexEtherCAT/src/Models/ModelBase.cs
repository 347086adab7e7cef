using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evmenex.EtherCAT.Models
{
    /// <summary>
    /// 数据模型基类
    /// </summary>
    public class ModelBase : INotifyPropertyChanged
    {
        #region 可验证的数据Model

        private bool enableValidate;
        /// <summary>
        /// 获取或设置一个值，指示是否允许验证
        /// </summary>
        public bool EnableValidate
        {
            get { return enableValidate; }
            set
            {
                // Setting the same value again raises no notification.
                if (enableValidate == value)
                {
                    return;
                }

                enableValidate = value;
                OnPropertyChanged("EnableValidate");
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when a Properity is validating.
        /// </summary>
        public event PropertyValidatingEventHandler PropertyValidating;

        /// <summary>
        /// 如果没有改变，返回False，并保存旧值，改变则返还True.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property">值</param>
        /// <param name="newValue">新值.</param>
        /// <param name="propertyName">属性名称.</param>
        /// <returns>
        ///   <c>true</c> if the specified property name is set property; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool SetProperty<T>(ref T property, T newValue, [CallerMemberName] string propertyName = "")
        {
            // Object.Equals handles null on either side and uses the type's own Equals, so an
            // equal value changes nothing and raises no event.
            if (!Object.Equals(property, newValue))
            {
                property = newValue;
                // The field is updated before notifying, so handlers read the new value.
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 验证属性改变
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="property">值</param>
        /// <param name="newValue">新值.</param>
        /// <param name="propertyName">属性名称.</param>
        public virtual void ValidatePropertyChanged<T>(ref T property, T newValue, [CallerMemberName] string propertyName = "")
        {
            if (!Object.Equals(property, newValue))
            {
                bool cancel;
                // With validation off, the change is accepted without raising PropertyValidating.
                if (EnableValidate)
                {
                    var eventArgs = new PropertyValidatingEventArgs(propertyName, newValue);
                    OnPropertyValidating(eventArgs);
                    cancel = eventArgs.CancelChanged;
                }
                else
                {
                    cancel = false;
                }

                // A cancelled change leaves the field as it was and raises no PropertyChanged.
                if (cancel)
                {
                    return;
                }

                property = newValue;
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// 通知属性改变.
        /// </summary>
        /// <param name="propertyName">属性名称.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 在改变属性前验证.
        /// </summary>
        /// <param name="e">验证参数.</param>
        public virtual void OnPropertyValidating(PropertyValidatingEventArgs e)
        {
            if (PropertyValidating != null)
            {
                PropertyValidating(this, e);
            }
        }
        #endregion
    }
}
