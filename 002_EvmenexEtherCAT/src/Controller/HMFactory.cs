/*
 * Picks the controller classes for one axis of a device. The application protocol decides first: a
 * Gmd device always gets the Gmd parameter controller and the Gmd view-model controller. Only
 * other devices are split further by the series the device reports. CreateFunctionController takes
 * the result of CreateObjectController as input.
 */
using Evmenex.EtherCAT.Device;
using Evmenex.EtherCAT.ViewModels;
/*
    注：负责EtherCAT通讯的控制器无法从业务上剥离，因为设备的不同型号可能会导致索引存在不同
 * */
namespace Evmenex.EtherCAT.Controller
{
    /// <summary>
    /// 业务层工厂
    /// </summary>
    public class HMFactory
    {
        /// <summary>
        /// 创建数据对象
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="axis">轴号</param>
        /// <returns>数据对象</returns>
        public HMObjectController CreateObjectController(EtherCATDevice device, int axis)
        {
            HMObjectController ctl = null;
            // The series is read from the device before the protocol check, so the read happens
            // even for Gmd devices, which ignore it.
            var series = device.ReadDeviceSeries();
            if (device.Info.AppProtocol == Models.AppProtocol.Gmd)
            {
                ctl = new GmdServoHMObjectController(device, axis);
            }
            else
            {
                // A series not matched by any case leaves ctl null, and null is returned.
                switch (series)
                {
                    case DeviceSeries.OpenLoopStep:
                        ctl = new Rs232StepperHMObjectController(device, axis, false);
                        break;
                    case DeviceSeries.CloseLoopStep:
                        ctl = new Rs232StepperHMObjectController(device, axis, true);
                        break;
                    case DeviceSeries.HighVoltagServo:
                    case DeviceSeries.LowVoltagServo:
                        ctl = new Rs232ServoHMObjectController(device, axis);
                        break;
                }
            }
            return ctl;
        }
        /// <summary>
        /// 创建逻辑对象
        /// </summary>
        /// <param name="device">设备对象</param>
        /// <param name="vm">视图对象</param>
        /// <param name="ctl">数据对象</param>
        /// <returns>逻辑对象</returns>
        public ViewModelController CreateFunctionController(EtherCATDevice device, HMViewModel vm, HMObjectController ctl)
        {
            if (device.Info.AppProtocol == Models.AppProtocol.Gmd)
            {
                return new GmdHMFunctionController(vm, ctl);
            }
            // Every protocol other than Gmd gets the same function controller, whichever object
            // controller was built.
            return new ComHMFunctionController(vm, ctl);
        }
    }
}
