/*
 * Holds the state a view binds to for target torque, slopes and limits: status flags, label texts,
 * seven editable value strings, a direction value with its enable flag, and three commands. All of
 * them raise change notification through ModelBase. There is no constructor, so every string and
 * command starts null, the direction starts at 0, and every flag except IsSupport starts false.
 * Flag, label and direction setters return early on an unchanged value, while the seven value
 * strings pass their backing fields by ref to the inherited ValidatePropertyChanged.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    public class PTViewModel : ModelBase
    {
        /// <summary>
        /// Backing fields for the seven value properties are grouped here, away from their
        /// properties. Each is written only by its own setter, through ValidatePropertyChanged.
        /// </summary>
        private string targetTorque;
        private string torqueSlope;
        private string enmergencyStopSlope;
        private string maxTorqueLimit;
        private string maxSpeedLimit;
        private string maxCurrentLimit;
        private string motorSpeedLimit;

        /// <summary>
        /// Starts true, while every other flag here starts false.
        /// </summary>
        private bool _isSupport = true;
        public bool IsSupport
        {
            get { return this._isSupport; }
            set
            {
                if (_isSupport == value)
                {
                    return;
                }
                this._isSupport = value;
                OnPropertyChanged(nameof(IsSupport));
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                // Single-line form of the same guard. Writing the current value returns before the
                // event, so true and then true raises one notification.
                if (_isSelected == value) { return; }
                this._isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// ArrivalTarget, InternalLimit and Fault are independent. No setter here clears or sets
        /// another, so any combination, such as ArrivalTarget and Fault both true, can be held at
        /// once.
        /// </summary>
        private bool _arrivalTarget;
        public bool ArrivalTarget
        {
            get { return this._arrivalTarget; }
            set
            {
                if (_arrivalTarget == value) { return; }
                this._arrivalTarget = value;
                OnPropertyChanged(nameof(ArrivalTarget));
            }
        }

        private bool _internalLimit;
        public bool InternalLimit
        {
            get { return this._internalLimit; }
            set
            {
                if (_internalLimit == value) { return; }
                this._internalLimit = value;
                OnPropertyChanged(nameof(InternalLimit));
            }
        }

        private bool _fault;
        public bool Fault
        {
            get { return this._fault; }
            set
            {
                if (_fault == value) { return; }
                this._fault = value;
                OnPropertyChanged(nameof(Fault));
            }
        }

        /// <summary>
        /// The label texts from here to MotorRunningDirectionTitle are stored as given and never
        /// feed into the value properties.
        /// </summary>
        private string _targetTorqueTitle;
        public string TargetTorqueTitle
        {
            get { return this._targetTorqueTitle; }
            set
            {
                // Ordinal comparison: "Nm" against "nm" is a change and notifies, and so is null
                // against an empty string; null against null is not.
                if (string.Equals(_targetTorqueTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._targetTorqueTitle = value;
                OnPropertyChanged(nameof(TargetTorqueTitle));
            }
        }

        private string _torqueSlopeTitle;
        public string TorqueSlopeTitle
        {
            get { return this._torqueSlopeTitle; }
            set
            {
                if (string.Equals(_torqueSlopeTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._torqueSlopeTitle = value;
                OnPropertyChanged(nameof(TorqueSlopeTitle));
            }
        }

        private string _enmergencyStopSlopeTitle;
        public string EnmergencyStopSlopeTitle
        {
            get { return this._enmergencyStopSlopeTitle; }
            set
            {
                if (string.Equals(_enmergencyStopSlopeTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._enmergencyStopSlopeTitle = value;
                OnPropertyChanged(nameof(EnmergencyStopSlopeTitle));
            }
        }

        private string _maxTorqueLimitTitle;
        public string MaxTorqueLimitTitle
        {
            get { return this._maxTorqueLimitTitle; }
            set
            {
                if (string.Equals(_maxTorqueLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._maxTorqueLimitTitle = value;
                OnPropertyChanged(nameof(MaxTorqueLimitTitle));
            }
        }

        private string _maxSpeedLimitTitle;
        public string MaxSpeedLimitTitle
        {
            get { return this._maxSpeedLimitTitle; }
            set
            {
                if (string.Equals(_maxSpeedLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._maxSpeedLimitTitle = value;
                OnPropertyChanged(nameof(MaxSpeedLimitTitle));
            }
        }

        private string _motorSpeedLimitTitle;
        public string MotorSpeedLimitTitle
        {
            get { return this._motorSpeedLimitTitle; }
            set
            {
                if (string.Equals(_motorSpeedLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._motorSpeedLimitTitle = value;
                OnPropertyChanged(nameof(MotorSpeedLimitTitle));
            }
        }

        private string _maxCurrentLimitTitle;
        public string MaxCurrentLimitTitle
        {
            get { return this._maxCurrentLimitTitle; }
            set
            {
                if (string.Equals(_maxCurrentLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._maxCurrentLimitTitle = value;
                OnPropertyChanged(nameof(MaxCurrentLimitTitle));
            }
        }

        private string _motorRunningDirectionTitle;
        public string MotorRunningDirectionTitle
        {
            get { return this._motorRunningDirectionTitle; }
            set
            {
                if (string.Equals(_motorRunningDirectionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._motorRunningDirectionTitle = value;
                OnPropertyChanged(nameof(MotorRunningDirectionTitle));
            }
        }

        /// <summary>
        /// The seven values are strings, so nothing in this class parses them or checks one against
        /// another, for example MaxTorqueLimit against TargetTorque.
        /// </summary>
        public string TargetTorque
        {
            get { return this.targetTorque; }
            set
            {
                // There is no inline guard. The field goes by ref so the inherited helper does the
                // write, with nameof supplying the property name. Whether an equal value is
                // skipped rests on that helper.
                this.ValidatePropertyChanged(ref this.targetTorque, value, nameof(this.TargetTorque));
            }
        }

        public string TorqueSlope
        {
            get { return this.torqueSlope; }
            set
            {
                this.ValidatePropertyChanged(ref this.torqueSlope, value, nameof(this.TorqueSlope));
            }
        }

        public string EnmergencyStopSlope
        {
            get { return this.enmergencyStopSlope; }
            set
            {
                this.ValidatePropertyChanged(ref this.enmergencyStopSlope, value, nameof(this.EnmergencyStopSlope));
            }
        }

        public string MaxTorqueLimit
        {
            get { return this.maxTorqueLimit; }
            set
            {
                this.ValidatePropertyChanged(ref this.maxTorqueLimit, value, nameof(this.MaxTorqueLimit));
            }
        }

        public string MaxSpeedLimit
        {
            get { return this.maxSpeedLimit; }
            set
            {
                this.ValidatePropertyChanged(ref this.maxSpeedLimit, value, nameof(this.MaxSpeedLimit));
            }
        }

        public string MaxCurrentLimit
        {
            get { return this.maxCurrentLimit; }
            set
            {
                this.ValidatePropertyChanged(ref this.maxCurrentLimit, value, nameof(this.MaxCurrentLimit));
            }
        }

        public string MotorSpeedLimit
        {
            get { return this.motorSpeedLimit; }
            set
            {
                this.ValidatePropertyChanged(ref this.motorSpeedLimit, value, nameof(this.MotorSpeedLimit));
            }
        }

        /// <summary>
        /// Starts at 0 and uses a plain == guard, unlike the string values above.
        /// </summary>
        private int _motorRunningDirection;
        public int MotorRunningDirection
        {
            get { return this._motorRunningDirection; }
            set
            {
                if (_motorRunningDirection == value) { return; }
                this._motorRunningDirection = value;
                OnPropertyChanged(nameof(MotorRunningDirection));
            }
        }

        /// <summary>
        /// The MotorRunningDirection setter does not consult this flag, so the direction can change
        /// while it is false.
        /// </summary>
        private bool _isMotorRunningDirectionEnable;
        public bool IsMotorRunningDirectionEnable
        {
            get { return this._isMotorRunningDirectionEnable; }
            set
            {
                if (_isMotorRunningDirectionEnable == value) { return; }
                this._isMotorRunningDirectionEnable = value;
                OnPropertyChanged(nameof(IsMotorRunningDirectionEnable));
            }
        }

        /// <summary>
        /// Never created in this class; it stays null until assigned from outside.
        /// </summary>
        private DelegateCommand _locateCommand;
        public DelegateCommand LocateCommand
        {
            get { return this._locateCommand; }
            set
            {
                // Static Equals returns true at once for the same reference, so reassigning the
                // current command raises nothing.
                if (Equals(LocateCommand, value))
                {
                    return;
                }
                this._locateCommand = value;
                OnPropertyChanged(nameof(LocateCommand));
            }
        }

        /// <summary>
        /// DownloadCommand and SaveCommand follow the same pattern. A view bound to any of the
        /// three commands sees null until it is set.
        /// </summary>
        private DelegateCommand _downloadCommand;
        public DelegateCommand DownloadCommand
        {
            get { return this._downloadCommand; }
            set
            {
                if (Equals(DownloadCommand, value))
                {
                    return;
                }
                this._downloadCommand = value;
                OnPropertyChanged(nameof(DownloadCommand));
            }
        }

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand
        {
            get { return this._saveCommand; }
            set
            {
                if (Equals(SaveCommand, value))
                {
                    return;
                }
                this._saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }
    }
}
