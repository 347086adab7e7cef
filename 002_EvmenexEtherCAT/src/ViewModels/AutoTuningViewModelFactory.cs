/*
 * Keeps one auto-tuning view model per device number and axis, each backed by a tuning client
 * chosen by the device's application protocol. CreateViewModel builds and initializes a view model
 * only the first time its key is seen and returns the cached one afterwards. Dispose disposes
 * every cached view model and empties the cache.
 */
using Evmenex.EtherCAT.Device;
using System;
using System.Collections.Generic;

namespace Evmenex.EtherCAT.ViewModels
{
    public class AutoTuningViewModelFactory:IDisposable
    {
        private Dictionary<int, AutoTuningViewModel> _dict;
        public AutoTuningViewModelFactory()
        {
            _dict = new Dictionary<int, AutoTuningViewModel>();
        }

        public AutoTuningViewModel CreateViewModel(EtherCATDevice device ,int axis)
        {
            var key = CreateKey(device.Number, axis);
            // A client is built on every call but is only used when the key is new.
            var process = CreateAutoTuningProcess(device, axis);

            if (!_dict.ContainsKey(key))
            {
                _dict[key] = new AutoTuningViewModel(process);
                _dict[key].Initialize();
            }
            return _dict[key];
        }

        public IAutoTuningBase CreateAutoTuningProcess(EtherCATDevice device, int axis)
        {

            // Rs232 devices get EtherCATAutoTuningClient; every other protocol gets
            // EtherCATGmdAutoTuningClient.
            if(device.Info.AppProtocol == Models.AppProtocol.Rs232)
            {
                return new EtherCATAutoTuningClient(device, axis);
            }

            return new EtherCATGmdAutoTuningClient(device, axis);
        }
        private int CreateKey(int number,int axis)
        {
            // The device number goes in the upper 16 bits and the axis in the lower: device 3,
            // axis 1 gives 196609. Keys stay distinct while the axis is between 0 and 65535.
            return (number << 16) | axis;
        }

        public IEnumerable<AutoTuningViewModel> GetViewModels()
        {
            return _dict.Values;
        }

        public void Dispose()
        {
            foreach (var vm in _dict.Values)
            {
                vm.Dispose();
            }

            _dict.Clear();
        }

    }
}
