/*
 * Holds the bindable state behind a motor control panel: enable, suspend, emergency stop and clear
 * alarm commands in local and global forms, an enable caption, enable flags, the axis state and
 * the motion mode selection. Every setter returns early on an equal value. It then either stores
 * through SetProperty or assigns the field and calls OnPropertyChanged itself. No command is
 * created here, so each stays null until other code assigns it. Changing CurrentModeIndex through
 * its setter raises a ModeChanging and ModeChanged pair, while ResetMode writes the index without
 * either event.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using Evmenex.EtherCAT.Models;

    /// <summary>
    /// Control motor view model
    /// </summary>
    public class ControlMotorViewModel : ModelBase
    {
        #region Property

        /// <summary>
        /// Null until outside code assigns it; the constructor creates only MotionModes, so
        /// anything bound to a command property sees null before then.
        /// </summary>
        private DelegateCommand _enableCommand;
        /// <summary>
        /// Enable command
        /// </summary>
        public DelegateCommand EnableCommand
        {
            get { return _enableCommand; }
            set
            {
                // Static object.Equals counts two nulls as equal and a null against a non-null as
                // different, so writing null over null raises nothing; every command setter in
                // this class uses the same guard.
                if (Equals(_enableCommand, value))
                {
                    return;
                }
                _enableCommand = value;
                OnPropertyChanged(nameof(EnableCommand));
            }
        }

        private DelegateCommand _suspendCommand;
        /// <summary>
        /// Suspend command
        /// </summary>
        public DelegateCommand SuspendCommand
        {
            get { return _suspendCommand; }
            set
            {
                if (Equals(_suspendCommand, value))
                {
                    return;
                }
                _suspendCommand = value;
                OnPropertyChanged(nameof(SuspendCommand));
            }
        }

        private DelegateCommand _enmergencyStopCommand;
        /// <summary>
        /// Enmergency stop command
        /// </summary>
        public DelegateCommand EnmergencyStopCommand
        {
            get { return _enmergencyStopCommand; }
            set
            {
                if (Equals(_enmergencyStopCommand, value))
                {
                    return;
                }
                _enmergencyStopCommand = value;
                OnPropertyChanged(nameof(EnmergencyStopCommand));
            }
        }

        private DelegateCommand _cleanAlarmCommand;
        /// <summary>
        /// Clean alarm command
        /// </summary>
        public DelegateCommand CleanAlarmCommand
        {
            get { return _cleanAlarmCommand; }
            set
            {
                if (Equals(_cleanAlarmCommand, value))
                {
                    return;
                }
                _cleanAlarmCommand = value;
                OnPropertyChanged(nameof(CleanAlarmCommand));
            }
        }

        private string _enableCommandText;
        /// <summary>
        /// Enable the motor text
        /// </summary>
        public string EnableCommandText
        {
            get
            {
                return _enableCommandText;
            }
            set
            {
                // Ordinal comparison is case-sensitive, so "Enable" replacing "enable" counts as a
                // change, while null written over null returns early.
                if (string.Equals(_enableCommandText, value, StringComparison.Ordinal))
                {
                    return;
                }
                // Equal strings have already returned above, so SetProperty is reached only with a
                // value that differs from the stored one.
                SetProperty(ref _enableCommandText, value);
            }
        }

        private bool _isSlaveEnable;
        /// <summary>
        /// Set or get the slave is enable..
        /// </summary>
        public bool IsSlaveEnable
        {
            get
            {
                return _isSlaveEnable;
            }
            set
            {
                if (_isSlaveEnable == value)
                {
                    return;
                }
                SetProperty(ref _isSlaveEnable, value);
            }
        }

        /// <summary>
        /// The three Global commands are stored and guarded exactly like EnableCommand,
        /// SuspendCommand, EnmergencyStopCommand and CleanAlarmCommand, but they are separate
        /// fields, so assigning one set leaves the other unchanged.
        /// </summary>
        private DelegateCommand _globalDisableCommand;
        /// <summary>
        /// Disable slave command
        /// </summary>
        public DelegateCommand GlobalDisableCommand
        {
            get { return _globalDisableCommand; }
            set
            {
                if (Equals(_globalDisableCommand, value))
                {
                    return;
                }
                _globalDisableCommand = value;
                OnPropertyChanged(nameof(GlobalDisableCommand));
            }
        }

        private DelegateCommand _globalEnmergencyStopCommand;
        /// <summary>
        /// Slave enmergency stop command
        /// </summary>
        public DelegateCommand GlobalEnmergencyStopCommand
        {
            get { return _globalEnmergencyStopCommand; }
            set
            {
                if (Equals(_globalEnmergencyStopCommand, value))
                {
                    return;
                }
                _globalEnmergencyStopCommand = value;
                OnPropertyChanged(nameof(GlobalEnmergencyStopCommand));
            }
        }

        private DelegateCommand _globalCleanAlarmCommand;
        /// <summary>
        /// Clean alarm self command
        /// </summary>
        public DelegateCommand GlobalCleanAlarmCommand
        {
            get { return _globalCleanAlarmCommand; }
            set
            {
                if (Equals(_globalCleanAlarmCommand, value))
                {
                    return;
                }
                _globalCleanAlarmCommand = value;
                OnPropertyChanged(nameof(GlobalCleanAlarmCommand));
            }
        }

        /// <summary>
        /// Occurs when mode is changing
        /// </summary>
        public event EventHandler<CancelEventArgs> ModeChanging;

        /// <summary>
        /// Occurs when mode is changed
        /// </summary>
        public event EventHandler ModeChanged;

        #region Mode

        /// <summary>
        /// Nothing in this class links CurrentMode to CurrentModeIndex or MotionModes, so setting
        /// one never updates the others; callers must keep them consistent themselves.
        /// </summary>
        private MotionSimulatorMode _currentMode;
        /// <summary>
        /// The current mode
        /// </summary>
        public MotionSimulatorMode CurrentMode
        {
            get { return _currentMode; }
            set
            {
                if (_currentMode == value)
                {
                    return;
                }
                SetProperty(ref _currentMode, value);
            }
        }

        private ObservableCollection<string> _motionModes;
        /// <summary>
        /// The modes
        /// </summary>
        public ObservableCollection<string> MotionModes
        {
            get { return _motionModes; }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check: a
                // new collection with the same items still counts as a change and notifies.
                if (Equals(MotionModes, value))
                {
                    return;
                }
                _motionModes = value;
                OnPropertyChanged(nameof(MotionModes));
            }
        }

        /// <summary>
        /// Starts at 0 even though MotionModes starts empty, and no setter or ResetMode checks the
        /// index against MotionModes.Count.
        /// </summary>
        private int _currentModeIndex;
        /// <summary>
        /// The index of the current mode
        /// </summary>
        public int CurrentModeIndex
        {
            get
            {
                return _currentModeIndex;
            }
            set
            {
                if (_currentModeIndex == value)
                {
                    return;
                }
                // The events fire only when SetProperty reports a change. For example, moving from
                // index 0 to 2 stores 2 first. ModeChanging then runs with a fresh
                // CancelEventArgs, and ModeChanged follows unless a handler set Cancel.
                if (SetProperty(ref _currentModeIndex, value))
                {
                    CancelEventArgs cancelEventArgs = new CancelEventArgs();
                    ModeChanging?.Invoke(this, cancelEventArgs);
                    // Cancel only suppresses ModeChanged; the new index stays stored. With no
                    // ModeChanging subscribers, Cancel stays false and ModeChanged is raised.
                    if (!cancelEventArgs.Cancel)
                    {
                        ModeChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        private bool _isCurrentModeEnable;
        /// <summary>
        /// Set or get the CurrentMode is enable..
        /// </summary>
        public bool IsCurrentModeEnable
        {
            get
            {
                return _isCurrentModeEnable;
            }
            set
            {
                if (_isCurrentModeEnable == value)
                {
                    return;
                }
                SetProperty(ref _isCurrentModeEnable, value);
            }
        }

        private string _slaveMode;
        /// <summary>
        /// The mode of the slave
        /// </summary>
        public string SlaveMode
        {
            get
            {
                return _slaveMode;
            }
            set
            {
                if (string.Equals(_slaveMode, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetProperty(ref _slaveMode, value);
            }
        }

        /// <summary>
        /// Set mode by index
        /// </summary>
        /// <param name="index"></param>
        public void ResetMode(int index)
        {
            // Writes the field directly, so neither the equality guard nor
            // ModeChanging/ModeChanged runs; this lets a ModeChanging handler restore an index
            // without setting off the events again.
            _currentModeIndex = index;
            // Raised on every call, even when the index was already equal.
            OnPropertyChanged(nameof(CurrentModeIndex));
        }
        #endregion  // Mode

        private AxisState _axisState;
        /// <summary>
        /// The current state of the axis
        /// </summary>
        public AxisState AxisState
        {
            get
            {
                return _axisState;
            }
            set
            {
                // An unchanged state returns here, so only a differing AxisState reaches
                // SetProperty.
                if (_axisState == value)
                {
                    return;
                }
                SetProperty(ref _axisState, value);
            }
        }

        #endregion  // Property

        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="ControlMotorViewModel"/>
        /// </summary>
        public ControlMotorViewModel()
        {
            // Starts empty and non-null, so bindings can enumerate it before any mode names are
            // added.
            MotionModes = new ObservableCollection<string>();
        }

        #endregion  // Constructor
    }
}
