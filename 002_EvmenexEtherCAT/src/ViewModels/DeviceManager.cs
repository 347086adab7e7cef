/*
 * Holds the list of EtherCAT devices and finds them by Number. The list itself is exposed, so
 * callers add and remove devices, and each lookup returns the first device with a matching number.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Evmenex.EtherCAT.Device;

namespace Evmenex.EtherCAT.ViewModels {
    public class DeviceManager {
        private List<EtherCATDevice> _devices;
        public DeviceManager() {
            _devices = new List<EtherCATDevice>();
        }
        public List<EtherCATDevice> Devices {
            get {
                return _devices;
            }
        }
        public EtherCATDevice SelectDevice(int number) {
            return _devices.Find(x => x.Number == number);
        }
        /// <summary>
        /// Requested order is kept, unknown numbers are skipped, and a number repeated in the
        /// request yields the device again. An empty request gives an empty collection.
        /// </summary>
        public ReadOnlyCollection<EtherCATDevice> SelectDevices(IEnumerable<int> numbers) {
            List<EtherCATDevice> devices = new List<EtherCATDevice>();
            foreach (int number in numbers) {
                EtherCATDevice targetDevice = _devices.Find(x => x.Number == number);
                if (targetDevice != null) {
                    devices.Add(targetDevice);
                }
            }
            return new ReadOnlyCollection<EtherCATDevice>(devices);
        }
        public List<EtherCATDevice> GetEvmeNexDevice() {
            // Returns a new list with only the devices whose Info is set; changing it does not
            // change Devices.
            return _devices.Where(d => d.Info != null).ToList();
        }
    }
}
