/*
 * Holds the state of a device tree: a network name, the collection of device tree nodes and the
 * selected device. The setters for the name and the selection return early when the value is
 * unchanged.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    using System.Collections.ObjectModel;
    using Evmenex.EtherCAT.Models;

    /// <summary>
    /// Device tree view model
    /// </summary>
    public class DeviceTreeViewModel : ModelBase
    {
        private string _networkName;
        /// <summary>
        /// Network name
        /// </summary>
        public string NetworkName
        {
            get
            {
                return _networkName;
            }
            set
            {
                if (string.Equals(_networkName, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _networkName = value;
                OnPropertyChanged(nameof(NetworkName));
            }
        }

        /// <summary>
        /// Device nodes
        /// </summary>
        public ObservableCollection<TreeNode<DeviceNodeViewModel>> DeviceNode { get; private set; }

        /// <summary>
        /// Null until something is selected; nothing here checks that the value appears in
        /// DeviceNode.
        /// </summary>
        private DeviceNodeViewModel _currentDevice;
        /// <summary>
        /// Get the selected device
        /// </summary>
        public DeviceNodeViewModel CurrentDevice
        {
            get { return _currentDevice; }
            set
            {
                // Static object.Equals handles null on either side, so clearing an already-null
                // selection raises nothing.
                if (Equals(_currentDevice, value))
                {
                    return;
                }
                SetProperty(ref _currentDevice, value);
            }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="DeviceTreeViewModel"/>
        /// </summary>
        public DeviceTreeViewModel()
        {
            // Created once here; the private setter stops outside code from replacing it, so
            // callers add and remove items on this one instance.
            DeviceNode = new ObservableCollection<TreeNode<DeviceNodeViewModel>>();
        }

        #endregion  // Constructor
    }
}
