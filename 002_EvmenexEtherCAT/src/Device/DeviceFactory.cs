/*
 * Picks the concrete EtherCATDevice subclass for a slave from its application protocol, building a
 * new device for the given slave number on each call.
 */
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.Device
{
    /// <summary>
    /// 设备工厂接口实现
    /// </summary>
    public static class DeviceFactory
    {
        /// <summary>
        /// Creates the specified slave number.
        /// </summary>
        /// <param name="info">The information.</param>
        /// <param name="number">The number.</param>
        public static EtherCATDevice Create(SlaveInformation info, int number)
        {
            // A null info still yields a device, an UnknowDevice that carries the number, so this
            // method never returns null.
            if (info == null)
            {
                return new UnknowDevice(null, number);
            }

            switch (info.AppProtocol)
            {
                case AppProtocol.Rs232:
                    return new Rs232Device(info, number);
                case AppProtocol.Gmd:
                    return new GmdDevice(info, number);
                default:
                    // Any protocol other than Rs232 or Gmd falls back to the Rs232 device.
                    return new Rs232Device(info, number);
            }
        }
    }
}
