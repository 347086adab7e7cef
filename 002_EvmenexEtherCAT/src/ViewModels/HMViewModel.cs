/*
 * Holds the state a view binds to: parameter slots built once in the constructor, status flags,
 * label texts, editable value strings, a direction value and three commands, each exposed as a
 * property that raises change notification through ModelBase. Most setters compare the new value
 * with the stored one and return early, so an unchanged value raises nothing. They use
 * object.Equals for references, == for bools and ints and ordinal comparison for strings. The
 * eight editable value strings instead pass their backing field by ref to the inherited
 * ValidatePropertyChanged. No property is derived from another, and all values and commands are
 * assigned from outside.
 */
using Evmenex.EtherCAT.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Evmenex.EtherCAT.ViewModels
{
    /// <summary>
    /// 回零视图模型
    /// </summary>
    public class HMViewModel : ModelBase
    {
        /// <summary>
        /// Builds every parameter slot up front, so these properties are non-null from construction
        /// on. Each slot is made with its parameterless constructor, and nothing here sets its
        /// content.
        /// </summary>
        public HMViewModel()
        {
            // Exactly four bool slots, indexes 0 to 3. StatusParameters[4] would throw
            // ArgumentOutOfRangeException unless items are added or the collection is replaced.
            StatusParameters = new ObservableCollection<UserParameterViewModel<bool>>()
            {
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>(),
                new UserParameterViewModel<bool>()
            };
            // A single int slot, separate from BackToZeroMethodNumber below; nothing in this class
            // copies one into the other.
            HomeMethodParameter = new UserParameterViewModel<int>();

            // Five string slots, indexes 0 to 4. Any reader that picks a slot by position depends
            // on this count and order.
            MotionParameters = new ObservableCollection<UserParameterViewModel<string>>()
            {
                new UserParameterViewModel<string>(),
                new UserParameterViewModel<string>(),
                new UserParameterViewModel<string>(),
                new UserParameterViewModel<string>(),
                new UserParameterViewModel<string>()
            };

            // Two string slots, indexes 0 and 1.
            LimitParameters = new ObservableCollection<UserParameterViewModel<string>>()
            {
                new UserParameterViewModel<string>(),
                new UserParameterViewModel<string>()
            };

            // DirectionParameter and ZWidthParameter are single slots. They are independent of
            // MotorRunningDirection and ZSignalDuration, which hold their own values.
            DirectionParameter = new UserParameterViewModel<int>();
            ZWidthParameter = new UserParameterViewModel<string>();
        }

        /// <summary>
        /// The constructor assigns this through the property. The first write therefore passes the
        /// guard (null against a new collection) and raises PropertyChanged during construction.
        /// </summary>
        private ObservableCollection<UserParameterViewModel<bool>> _statusParameters;
        public ObservableCollection<UserParameterViewModel<bool>> StatusParameters
        {
            get { return this._statusParameters; }
            set
            {
                // Static object.Equals is true when both are null or are the same reference.
                // ObservableCollection does not override Equals, so a different collection with
                // identical items still counts as a change and is stored and announced.
                if (Equals(StatusParameters, value))
                {
                    return;
                }
                this._statusParameters = value;
                // Only replacing the whole collection raises this event. Adding, removing or
                // replacing items inside it raises the collection's own CollectionChanged instead.
                OnPropertyChanged(nameof(StatusParameters));
            }
        }

        private UserParameterViewModel<int> _homeMethodParameter;
        public UserParameterViewModel<int> HomeMethodParameter
        {
            get { return this._homeMethodParameter; }
            set
            {
                // object.Equals defers to UserParameterViewModel<int>'s Equals to decide whether
                // an incoming slot counts as unchanged; without an override it is a reference
                // check.
                if (Equals(HomeMethodParameter, value))
                {
                    return;
                }
                this._homeMethodParameter = value;
                OnPropertyChanged(nameof(HomeMethodParameter));
            }
        }

        private ObservableCollection<UserParameterViewModel<string>> _motionParameters;
        public ObservableCollection<UserParameterViewModel<string>> MotionParameters
        {
            get { return this._motionParameters; }
            set
            {
                if (Equals(MotionParameters, value))
                {
                    return;
                }
                this._motionParameters = value;
                OnPropertyChanged(nameof(MotionParameters));
            }
        }

        private ObservableCollection<UserParameterViewModel<string>> _limitParameters;
        public ObservableCollection<UserParameterViewModel<string>> LimitParameters
        {
            get { return this._limitParameters; }
            set
            {
                if (Equals(LimitParameters, value))
                {
                    return;
                }
                this._limitParameters = value;
                OnPropertyChanged(nameof(LimitParameters));
            }
        }

        private UserParameterViewModel<int> _directionParameter;
        public UserParameterViewModel<int> DirectionParameter
        {
            get { return this._directionParameter; }
            set
            {
                if (Equals(DirectionParameter, value))
                {
                    return;
                }
                this._directionParameter = value;
                OnPropertyChanged(nameof(DirectionParameter));
            }
        }

        private UserParameterViewModel<string> _zWidthParameter;
        public UserParameterViewModel<string> ZWidthParameter
        {
            get { return this._zWidthParameter; }
            set
            {
                if (Equals(ZWidthParameter, value))
                {
                    return;
                }
                this._zWidthParameter = value;
                OnPropertyChanged(nameof(ZWidthParameter));
            }
        }

        /// <summary>
        /// Typed as ModelBase, so any view model derived from it can be placed here. It starts
        /// null, and nothing in this class assigns it.
        /// </summary>
        private ModelBase _functionOptionVM;
        public ModelBase FunctionOptionVM
        {
            get { return this._functionOptionVM; }
            set
            {
                // Compares the field rather than the property, which gives the same result because
                // the getter returns the field unchanged.
                if (Equals(_functionOptionVM, value))
                {
                    return;
                }
                this._functionOptionVM = value;
                OnPropertyChanged(nameof(FunctionOptionVM));
            }
        }

        /// <summary>
        /// Starts true, while every other flag in this class starts false.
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

        /// <summary>
        /// Starts false, so setting false on a new instance is caught by the guard and raises
        /// nothing.
        /// </summary>
        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                this._isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Plain status text, not tied to the bool flags that follow; nothing here keeps the text
        /// and the flags consistent.
        /// </summary>
        private string _backToZeroStatus;
        public string BackToZeroStatus
        {
            get { return this._backToZeroStatus; }
            set
            {
                // Ordinal comparison is case-sensitive and culture-independent. "Done" to "done"
                // is a change and raises the event, and so is null to an empty string; null to
                // null is not.
                if (string.Equals(_backToZeroStatus, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._backToZeroStatus = value;
                OnPropertyChanged(nameof(BackToZeroStatus));
            }
        }

        /// <summary>
        /// The bool flags from here to Fault store and notify only on an actual flip. Writing true
        /// and then true again raises a single event.
        /// </summary>
        private bool _arriveTagitValue;
        public bool ArriveTagitValue
        {
            get { return this._arriveTagitValue; }
            set
            {
                if (_arriveTagitValue == value)
                {
                    return;
                }
                this._arriveTagitValue = value;
                OnPropertyChanged(nameof(ArriveTagitValue));
            }
        }

        /// <summary>
        /// BackToZeroComplete and BackToZeroFault are independent; neither setter touches the
        /// other, so both can be true at once.
        /// </summary>
        private bool _backToZeroComplete;
        public bool BackToZeroComplete
        {
            get { return this._backToZeroComplete; }
            set
            {
                if (_backToZeroComplete == value)
                {
                    return;
                }
                this._backToZeroComplete = value;
                OnPropertyChanged(nameof(BackToZeroComplete));
            }
        }

        private bool _backToZeroFault;
        public bool BackToZeroFault
        {
            get { return this._backToZeroFault; }
            set
            {
                if (_backToZeroFault == value)
                {
                    return;
                }
                this._backToZeroFault = value;
                OnPropertyChanged(nameof(BackToZeroFault));
            }
        }

        private bool _internalLimit;
        public bool InternalLimit
        {
            get { return this._internalLimit; }
            set
            {
                if (_internalLimit == value)
                {
                    return;
                }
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
                if (_fault == value)
                {
                    return;
                }
                this._fault = value;
                OnPropertyChanged(nameof(Fault));
            }
        }

        /// <summary>
        /// Equals on List&lt;UserOption&gt; is a reference check, and List raises no change events
        /// of its own. Adding to or editing the existing list notifies nothing; assign a new list
        /// to notify.
        /// </summary>
        private List<UserOption> _backToZeroMethodList;
        public List<UserOption> BackToZeroMethodList
        {
            get { return this._backToZeroMethodList; }
            set
            {
                if (Equals(BackToZeroMethodList, value))
                {
                    return;
                }
                this._backToZeroMethodList = value;
                OnPropertyChanged(nameof(BackToZeroMethodList));
            }
        }

        /// <summary>
        /// The Title properties from here to OriginOperationOptionTitle are display labels stored
        /// as given with the same ordinal guard. None of them affects the matching value property.
        /// </summary>
        private string _backToZeroMethodTitle;
        public string BackToZeroMethodTitle
        {
            get { return this._backToZeroMethodTitle; }
            set
            {
                if (string.Equals(_backToZeroMethodTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._backToZeroMethodTitle = value;
                OnPropertyChanged(nameof(BackToZeroMethodTitle));
            }
        }

        private string _fastBackToZeroTitle;
        public string FastBackToZeroTitle
        {
            get { return this._fastBackToZeroTitle; }
            set
            {
                if (string.Equals(_fastBackToZeroTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._fastBackToZeroTitle = value;
                OnPropertyChanged(nameof(FastBackToZeroTitle));
            }
        }

        private string _slowBackToZeroTitle;
        public string SlowBackToZeroTitle
        {
            get { return this._slowBackToZeroTitle; }
            set
            {
                if (string.Equals(_slowBackToZeroTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._slowBackToZeroTitle = value;
                OnPropertyChanged(nameof(SlowBackToZeroTitle));
            }
        }

        private string _accelerationTitle;
        public string AccelerationTitle
        {
            get { return this._accelerationTitle; }
            set
            {
                if (string.Equals(_accelerationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._accelerationTitle = value;
                OnPropertyChanged(nameof(AccelerationTitle));
            }
        }

        private string _originOffsetTitle;
        public string OriginOffsetTitle
        {
            get { return this._originOffsetTitle; }
            set
            {
                if (string.Equals(_originOffsetTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._originOffsetTitle = value;
                OnPropertyChanged(nameof(OriginOffsetTitle));
            }
        }

        private string _emergencyStopAccelerationTitle;
        public string EmergencyStopAccelerationTitle
        {
            get { return this._emergencyStopAccelerationTitle; }
            set
            {
                if (string.Equals(_emergencyStopAccelerationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._emergencyStopAccelerationTitle = value;
                OnPropertyChanged(nameof(EmergencyStopAccelerationTitle));
            }
        }

        private string _torqueBackToZeroLimitTitle;
        public string TorqueBackToZeroLimitTitle
        {
            get { return this._torqueBackToZeroLimitTitle; }
            set
            {
                if (string.Equals(_torqueBackToZeroLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._torqueBackToZeroLimitTitle = value;
                OnPropertyChanged(nameof(TorqueBackToZeroLimitTitle));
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

        private string _originOperationOptionTitle;
        public string OriginOperationOptionTitle
        {
            get { return this._originOperationOptionTitle; }
            set
            {
                if (string.Equals(_originOperationOptionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._originOperationOptionTitle = value;
                OnPropertyChanged(nameof(OriginOperationOptionTitle));
            }
        }

        /// <summary>
        /// The value properties from here on use fields without the underscore prefix and route
        /// writes through ValidatePropertyChanged, unlike the label and flag properties above.
        /// </summary>
        private string fastBackToZero;
        public string FastBackToZero
        {
            get { return this.fastBackToZero; }
            set
            {
                // There is no inline equality guard. The field goes by ref so the inherited helper
                // does the write, and nameof passes the exact property name. Whether an equal
                // value is skipped depends on that helper.
                this.ValidatePropertyChanged(ref this.fastBackToZero, value, nameof(this.FastBackToZero));
            }
        }

        private string slowBackToZero;
        public string SlowBackToZero
        {
            get { return this.slowBackToZero; }
            set
            {
                this.ValidatePropertyChanged(ref this.slowBackToZero, value, nameof(this.SlowBackToZero));
            }
        }

        private string acceleration;
        public string Acceleration
        {
            get { return this.acceleration; }
            set
            {
                this.ValidatePropertyChanged(ref this.acceleration, value, nameof(this.Acceleration));
            }
        }

        private string originOffset;
        public string OriginOffset
        {
            get { return this.originOffset; }
            set
            {
                // Kept as a string like the other values; this class never parses it into a
                // number.
                this.ValidatePropertyChanged(ref this.originOffset, value, nameof(this.OriginOffset));
            }
        }

        private string emergencyStopAcceleration;
        public string EmergencyStopAcceleration
        {
            get { return this.emergencyStopAcceleration; }
            set
            {
                this.ValidatePropertyChanged(ref this.emergencyStopAcceleration, value, nameof(this.EmergencyStopAcceleration));
            }
        }

        private string torqueBackToZeroLimit;
        public string TorqueBackToZeroLimit
        {
            get { return this.torqueBackToZeroLimit; }
            set
            {
                this.ValidatePropertyChanged(ref this.torqueBackToZeroLimit, value, nameof(this.TorqueBackToZeroLimit));
            }
        }

        private string maxSpeedLimit;
        public string MaxSpeedLimit
        {
            get { return this.maxSpeedLimit; }
            set
            {
                this.ValidatePropertyChanged(ref this.maxSpeedLimit, value, nameof(this.MaxSpeedLimit));
            }
        }

        /// <summary>
        /// Kept as an int with a plain == guard rather than the helper used by the value strings;
        /// it starts at 0.
        /// </summary>
        private int _motorRunningDirection;
        public int MotorRunningDirection
        {
            get { return this._motorRunningDirection; }
            set
            {
                if (_motorRunningDirection == value)
                {
                    return;
                }
                this._motorRunningDirection = value;
                OnPropertyChanged(nameof(MotorRunningDirection));
            }
        }

        /// <summary>
        /// Starts false. The MotorRunningDirection setter never reads it, so the direction can
        /// still change while this is false.
        /// </summary>
        private bool _isMotorRunningDirectionEnable;
        public bool IsMotorRunningDirectionEnable
        {
            get { return this._isMotorRunningDirectionEnable; }
            set
            {
                if (_isMotorRunningDirectionEnable == value)
                {
                    return;
                }
                this._isMotorRunningDirectionEnable = value;
                OnPropertyChanged(nameof(IsMotorRunningDirectionEnable));
            }
        }

        /// <summary>
        /// Goes through ValidatePropertyChanged like the other values, while its label
        /// ZSignalDurationText below is a plain guarded string.
        /// </summary>
        private string zSignalDuration;
        public string ZSignalDuration
        {
            get { return this.zSignalDuration; }
            set
            {
                this.ValidatePropertyChanged(ref this.zSignalDuration, value, nameof(this.ZSignalDuration));
            }
        }

        /// <summary>
        /// A plain flag that starts false, with the same guard that skips an unchanged value.
        /// </summary>
        private bool _checkInvalidSignal;
        public bool CheckInvalidSignal
        {
            get { return this._checkInvalidSignal; }
            set
            {
                if (_checkInvalidSignal == value) { return; }
                this._checkInvalidSignal = value;
                OnPropertyChanged(nameof(CheckInvalidSignal));
            }
        }

        /// <summary>
        /// Stored as text with the ordinal guard, not as a number or as an entry of an option list.
        /// </summary>
        private string _originOperationOption;
        public string OriginOperationOption
        {
            get { return this._originOperationOption; }
            set
            {
                if (string.Equals(_originOperationOption, value, StringComparison.Ordinal))
                {
                    return;
                }
                _originOperationOption = value;
                OnPropertyChanged(nameof(OriginOperationOption));
            }
        }

        /// <summary>
        /// Starts at 0. Nothing here ties it to HomeMethodParameter or to an entry in
        /// BackToZeroMethodList, so whoever sets one must keep the others in step.
        /// </summary>
        private int _backToZeroMethodNumber;
        public int BackToZeroMethodNumber
        {
            get { return this._backToZeroMethodNumber; }
            set
            {
                if (_backToZeroMethodNumber == value)
                {
                    return;
                }
                this._backToZeroMethodNumber = value;
                OnPropertyChanged(nameof(BackToZeroMethodNumber));
            }
        }

        /// <summary>
        /// Label text kept separately from TorqueBackToZeroLimitTitle; the two are changed
        /// independently.
        /// </summary>
        private string _torqueBackToZeroLimitText;
        public string TorqueBackToZeroLimitText
        {
            get { return this._torqueBackToZeroLimitText; }
            set
            {
                if (string.Equals(_torqueBackToZeroLimitText, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._torqueBackToZeroLimitText = value;
                OnPropertyChanged(nameof(TorqueBackToZeroLimitText));
            }
        }

        private string _zSignalDurationText;
        public string ZSignalDurationText
        {
            get { return this._zSignalDurationText; }
            set
            {
                if (string.Equals(_zSignalDurationText, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._zSignalDurationText = value;
                OnPropertyChanged(nameof(ZSignalDurationText));
            }
        }

        /// <summary>
        /// Unit text is stored only for display and is never applied to TorqueBackToZeroLimit here.
        /// </summary>
        private string _torqueBackToZeroLimitUnit;
        public string TorqueBackToZeroLimitUnit
        {
            get { return this._torqueBackToZeroLimitUnit; }
            set
            {
                if (string.Equals(_torqueBackToZeroLimitUnit, value, StringComparison.Ordinal))
                {
                    return;
                }
                this._torqueBackToZeroLimitUnit = value;
                OnPropertyChanged(nameof(TorqueBackToZeroLimitUnit));
            }
        }

        /// <summary>
        /// Both visibility flags start false, so anything bound to them stays hidden until one is
        /// set true.
        /// </summary>
        private bool _isTorqueBackToZeroLimitVisible;
        public bool IsTorqueBackToZeroLimitVisible
        {
            get { return this._isTorqueBackToZeroLimitVisible; }
            set
            {
                if (_isTorqueBackToZeroLimitVisible == value)
                {
                    return;
                }
                this._isTorqueBackToZeroLimitVisible = value;
                OnPropertyChanged(nameof(IsTorqueBackToZeroLimitVisible));
            }
        }

        private bool _isZSignalDurationTextVisible;
        public bool IsZSignalDurationTextVisible
        {
            get { return this._isZSignalDurationTextVisible; }
            set
            {
                if (_isZSignalDurationTextVisible == value)
                {
                    return;
                }
                this._isZSignalDurationTextVisible = value;
                OnPropertyChanged(nameof(IsZSignalDurationTextVisible));
            }
        }

        /// <summary>
        /// None of the three commands is created in this class; each stays null until assigned from
        /// outside. Static Equals returns true for the same reference, so reassigning the current
        /// command raises nothing.
        /// </summary>
        private DelegateCommand _backToZeroCommand;
        public DelegateCommand BackToZeroCommand
        {
            get { return this._backToZeroCommand; }
            set
            {
                if (Equals(BackToZeroCommand, value))
                {
                    return;
                }
                this._backToZeroCommand = value;
                OnPropertyChanged(nameof(BackToZeroCommand));
            }
        }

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
