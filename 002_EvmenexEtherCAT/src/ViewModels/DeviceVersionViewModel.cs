/*
 * Holds one row of the device-version dialog, pairing the version read from a slave with the
 * configured one.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    public class DeviceVersionViewModel
    {

        public DeviceVersionViewModel()
        {

        }
         /// <summary>
         /// configVersion holds either the configured version or a not-found marker.
         /// </summary>
         public DeviceVersionViewModel(int index, string name,string deviceVersion,string configVersion)
        {
            this.Number = index;
            this.Name = name;
            this.DeviceVersion = deviceVersion;
            this.ConfigVersion = configVersion;
        }

        public int Number { get; set; }
        public string Name{get;set;}
        public string DeviceVersion { get; set; }
        public string ConfigVersion { get; set; }


    }



}
