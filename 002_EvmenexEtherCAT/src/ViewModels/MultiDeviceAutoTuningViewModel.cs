/*
 * Pairs a device tree, created with the view model, with the AutoTuningViewModel currently shown;
 * assigning AutoTuning notifies only when Equals reports a different view model.
 */
using Evmenex.EtherCAT.Models;

namespace Evmenex.EtherCAT.ViewModels
{
    public class MultiDeviceAutoTuningViewModel:ModelBase
    {
        public AutoTuningViewModel _autoTuning;

        public MultiDeviceAutoTuningViewModel()
        {
            DeviceTree = new DeviceTreeViewModel();
        }

        public DeviceTreeViewModel DeviceTree { get; }
        public AutoTuningViewModel AutoTuning
        {
            get { return _autoTuning; }
            set
            {
                if (Equals(_autoTuning, value))
                {
                    return;
                }
                SetProperty(ref _autoTuning, value);
            }
        }

    }
}
