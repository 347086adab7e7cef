/*
 * Two WPF value converters turn an AxisState into a brush and a label for display. Both map
 * Enable, Disable and Fault, and give a neutral result for any other value. Conversion runs one
 * way only.
 */
using Evmenex.EtherCAT.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Evmenex.EtherCAT.Views
{
    /// <summary>
    /// 状态转换
    /// </summary>
    public class AxisStateToBrush : IValueConverter
    {
        /// <summary>
        /// Created once per converter instance, so every Enable result returns the same green brush
        /// object instead of a new one per call.
        /// </summary>
        SolidColorBrush enableBrush = new SolidColorBrush(Color.FromArgb(255, 46, 191, 99));
        /// <summary>
        /// 值转换方向
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">文化</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is unboxed as AxisState here, so a null value throws before any case
            // is checked.
            switch ((AxisState)value)
            {
                case AxisState.Enable:
                    return enableBrush;
                case AxisState.Disable:
                    return Brushes.Gray;
                case AxisState.Fault:
                    return Brushes.Red;
                default:
                    break;
            }

            // Values outside the three cases fall through the default and show gray, the same as
            // Disable.
            return Brushes.Gray;
        }

        /// <summary>
        /// 反转换方向
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数.</param>
        /// <param name="culture">文化</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting a brush back to a state is not supported, so a two-way binding throws
            // here.
            throw new NotImplementedException();
        }
    }

    public class AxisStateToText : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// 值转换方向
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数</param>
        /// <param name="culture">文化</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Uses the same unboxing as the brush converter; the three labels read enable, disable
            // and fault.
            switch ((AxisState)value)
            {
                case AxisState.Enable:
                    return "使能";
                case AxisState.Disable:
                    return "非使能";
                case AxisState.Fault:
                    return "故障";
                default:
                    break;
            }

            // Unmatched states get an empty label.
            return "";
        }

        /// <summary>
        /// 反转换方向
        /// </summary>
        /// <param name="value">值</param>
        /// <param name="targetType">类型</param>
        /// <param name="parameter">参数.</param>
        /// <param name="culture">文化</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
