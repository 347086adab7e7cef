/*
 * Describes one device entry for a device tree: its station number, axis, name and device type,
 * plus four commands that each take an int argument. Each setter returns early on an equal value
 * and otherwise assigns the field and raises OnPropertyChanged by name. The commands are not
 * created here and stay null until outside code assigns them.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    using Evmenex.EtherCAT.Models;

    /// <summary>
    /// Device node view model
    /// </summary>
    public class DeviceNodeViewModel : ModelBase
    {
        #region Property

        /// <summary>
        /// Holds whatever the caller passes; no range or uniqueness check is made, so two nodes can
        /// carry the same number.
        /// </summary>
        private int _number;
        /// <summary>
        /// Device number
        /// Use to show master the station order
        /// </summary>
        public int Number
        {
            get { return _number; }
            set
            {
                if (_number == value)
                {
                    return;
                }
                // Assigned only after the equality check, so a notification is raised only for a
                // real change.
                _number = value;
                OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// ushort limits values to 0 through 65535; the compiler rejects a larger constant, while a
        /// cast from a wider type would wrap.
        /// </summary>
        private ushort _axis;
        /// <summary>
        /// Axis
        /// </summary>
        public ushort Axis
        {
            get { return _axis; }
            set
            {
                if (_axis == value)
                {
                    return;
                }
                _axis = value;
                OnPropertyChanged(nameof(Axis));
            }
        }

        private string _name;
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // Case-sensitive ordinal comparison; null over null returns early, and a null name
                // over a non-null one notifies.
                if (string.Equals(_name, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private DeviceType _type;
        /// <summary>
        /// Type
        /// </summary>
        public DeviceType Type
        {
            get { return _type; }
            set
            {
                if (_type == value)
                {
                    return;
                }
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        #region Command bind

        /// <summary>
        /// Null until assigned; the int argument comes from whoever executes the command, and this
        /// class does not check it.
        /// </summary>
        private DelegateCommand<int> _switchToInitCommand;
        /// <summary>
        /// Switch to init command
        /// </summary>
        public DelegateCommand<int> SwitchToInitCommand
        {
            get
            {
                return _switchToInitCommand;
            }
            set
            {
                // The check reads the property getter, which returns the same field, so the guard
                // works the same way as in the other setters.
                if (Equals(SwitchToInitCommand, value))
                {
                    return;
                }
                _switchToInitCommand = value;
                OnPropertyChanged(nameof(SwitchToInitCommand));
            }
        }

        private DelegateCommand<int> _switchToPreOperationalCommand;
        /// <summary>
        /// Switch to pre-operational command
        /// </summary>
        public DelegateCommand<int> SwitchToPreOperationalCommand
        {
            get
            {
                return _switchToPreOperationalCommand;
            }
            set
            {
                if (Equals(SwitchToPreOperationalCommand, value))
                {
                    return;
                }
                _switchToPreOperationalCommand = value;
                OnPropertyChanged(nameof(SwitchToPreOperationalCommand));
            }
        }

        private DelegateCommand<int> _switchToSafeOperationalCommand;
        /// <summary>
        /// Switch to safe operational command
        /// </summary>
        public DelegateCommand<int> SwitchToSafeOperationalCommand
        {
            get
            {
                return _switchToSafeOperationalCommand;
            }
            set
            {
                if (Equals(SwitchToSafeOperationalCommand, value))
                {
                    return;
                }
                _switchToSafeOperationalCommand = value;
                OnPropertyChanged(nameof(SwitchToSafeOperationalCommand));
            }
        }

        private DelegateCommand<int> _switchToOperationalCommand;
        /// <summary>
        /// Switch to operational command
        /// </summary>
        public DelegateCommand<int> SwitchToOperationalCommand
        {
            get
            {
                return _switchToOperationalCommand;
            }
            set
            {
                if (Equals(SwitchToOperationalCommand, value))
                {
                    return;
                }
                _switchToOperationalCommand = value;
                OnPropertyChanged(nameof(SwitchToOperationalCommand));
            }
        }

        #endregion  // Command bind

        #endregion  // Property

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="DeviceNodeViewModel"/>
        /// </summary>
        public DeviceNodeViewModel()
        {

        }

        /// <summary>
        /// Initializes a new instance of <see cref="DeviceNodeViewModel"/>
        /// </summary>
        /// <param name="number"></param>
        /// <param name="axis"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public DeviceNodeViewModel(int number, ushort axis, string name, DeviceType type)
        {
            // Each value goes through its setter. Because the fields start at defaults, passing 0,
            // 0, null or the enum's zero value returns early without a notification. For example,
            // (0, 3, "A", t) leaves Number unchanged but assigns Axis and Name.
            Number = number;
            Axis = axis;
            Name = name;
            Type = type;
        }

        #endregion  // Constructor
    }
}
