/*
 * Holds the bindable state of one motion-parameter panel. It keeps sixteen parameter values as raw
 * text, a display title for each of them plus one for the running direction, and six status and
 * selection flags. It also keeps a direction number with its enable flag, two mode toggles and
 * three command slots. Each setter written out here compares the new value with the stored one,
 * returns early when they are equal, and otherwise stores it and calls OnPropertyChanged with the
 * property's name. The sixteen parameter setters instead pass their backing field by reference to
 * ValidatePropertyChanged from ModelBase. Nothing in the class invokes its own commands.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    public class PPViewModel : ModelBase
    {
        /// <summary>
        /// Backing text for the sixteen parameter properties further down. They start as null and
        /// are written only through ValidatePropertyChanged, which receives them by reference. No
        /// parsing happens here, so whatever text is stored is exactly what the getters hand back.
        /// </summary>
        private string targetPosition;
        private string acceleration;
        private string maxSpeed;
        private string deceleration;
        private string terminateSpeed;
        private string enmergencyStopDeceleration;
        private string minPositionLimit;
        private string maxSpeedLimit;
        private string maxPositionLimit;
        private string maxAccelerationLimit;
        private string motorSpeedLimit;
        private string maxDecelerationLimit;
        private string positionOffsetWindow;
        private string inPlaceWindow;
        private string positionOffsetTime;
        private string inPlaceWindowTime;
        /// <summary>
        /// The only flag in this class that starts true, so a binding reads IsSupport as true
        /// before anything assigns it. Assigning true again raises nothing.
        /// </summary>
        private bool _IsSupport = true;
        public bool IsSupport
        {
            get { return _IsSupport; }
            set
            {
                // The equality guard makes a repeated assignment silent. Without it, every write
                // of the same value, including one echoed back by a two-way binding, would raise
                // another change notification.
                if (_IsSupport == value)
                {
                    return;
                }

                _IsSupport = value;
                // The property name is passed as a literal string. If the property is renamed and
                // this text is not, bound views stop hearing about changes to it.
                OnPropertyChanged("IsSupport");
            }
        }
        /// <summary>
        /// Starts false. Like the other plain flags, it is stored and announced only, and nothing
        /// in this class reacts to its value.
        /// </summary>
        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected == value)
                {
                    return;
                }

                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// First of four status flags: PositionResponse, PositionOffsetTooBig, InternalLimit and
        /// Fault. Each starts false and changes only when outside code assigns it.
        /// </summary>
        private bool _PositionResponse;
        public bool PositionResponse
        {
            get { return _PositionResponse; }
            set
            {
                if (_PositionResponse == value)
                {
                    return;
                }

                _PositionResponse = value;
                OnPropertyChanged("PositionResponse");
            }
        }

        private bool _PositionOffsetTooBig;
        public bool PositionOffsetTooBig
        {
            get { return _PositionOffsetTooBig; }
            set
            {
                if (_PositionOffsetTooBig == value)
                {
                    return;
                }

                _PositionOffsetTooBig = value;
                OnPropertyChanged("PositionOffsetTooBig");
            }
        }

        private bool _InternalLimit;
        public bool InternalLimit
        {
            get { return _InternalLimit; }
            set
            {
                if (_InternalLimit == value)
                {
                    return;
                }

                _InternalLimit = value;
                OnPropertyChanged("InternalLimit");
            }
        }
        private bool _Fault;
        public bool Fault
        {
            get { return _Fault; }
            set
            {
                if (_Fault == value)
                {
                    return;
                }

                _Fault = value;
                OnPropertyChanged("Fault");
            }
        }
        /// <summary>
        /// Title properties hold the label text shown next to each parameter. They start as null
        /// and are independent of the parameter values, so changing a title never touches the
        /// matching value.
        /// </summary>
        private string _targetPositionTitle;
        public string TargetPositionTitle
        {
            get { return _targetPositionTitle; }
            set
            {
                // Ordinal comparison is case-sensitive and culture-independent. Replacing "Speed"
                // with "speed" therefore raises a notification, while null over null returns
                // early. Going from null to an empty string counts as a change.
                if (string.Equals(_targetPositionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetPositionTitle = value;
                OnPropertyChanged("TargetPositionTitle");
            }
        }

        private string _accelerationTitle;
        public string AccelerationTitle
        {
            get { return _accelerationTitle; }
            set
            {
                if (string.Equals(_accelerationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _accelerationTitle = value;
                OnPropertyChanged("AccelerationTitle");
            }
        }

        private string _maxSpeedTitle;
        public string MaxSpeedTitle
        {
            get { return _maxSpeedTitle; }
            set
            {
                if (string.Equals(_maxSpeedTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _maxSpeedTitle = value;
                OnPropertyChanged("MaxSpeedTitle");
            }
        }

        private string _decelerationTitle;
        public string DecelerationTitle
        {
            get { return _decelerationTitle; }
            set
            {
                if (string.Equals(_decelerationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _decelerationTitle = value;
                OnPropertyChanged("DecelerationTitle");
            }
        }

        private string _terminateSpeedTitle;
        public string TerminateSpeedTitle
        {
            get { return _terminateSpeedTitle; }
            set
            {
                if (string.Equals(_terminateSpeedTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _terminateSpeedTitle = value;
                OnPropertyChanged("TerminateSpeedTitle");
            }
        }

        private string _enmergencyStopDecelerationTitle;
        public string EnmergencyStopDecelerationTitle
        {
            get { return _enmergencyStopDecelerationTitle; }
            set
            {
                if (string.Equals(_enmergencyStopDecelerationTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _enmergencyStopDecelerationTitle = value;
                OnPropertyChanged("EnmergencyStopDecelerationTitle");
            }
        }

        private string _minPositionLimitTitle;
        public string MinPositionLimitTitle
        {
            get { return _minPositionLimitTitle; }
            set
            {
                if (string.Equals(_minPositionLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _minPositionLimitTitle = value;
                OnPropertyChanged("MinPositionLimitTitle");
            }
        }

        private string _maxSpeedLimitTitle;
        public string MaxSpeedLimitTitle
        {
            get { return _maxSpeedLimitTitle; }
            set
            {
                if (string.Equals(_maxSpeedLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _maxSpeedLimitTitle = value;
                OnPropertyChanged("MaxSpeedLimitTitle");
            }
        }

        private string _maxPositionLimitTitle;
        public string MaxPositionLimitTitle
        {
            get { return _maxPositionLimitTitle; }
            set
            {
                if (string.Equals(_maxPositionLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _maxPositionLimitTitle = value;
                OnPropertyChanged("MaxPositionLimitTitle");
            }
        }

        private string _maxAccelerationLimitTitle;
        public string MaxAccelerationLimitTitle
        {
            get { return _maxAccelerationLimitTitle; }
            set
            {
                if (string.Equals(_maxAccelerationLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _maxAccelerationLimitTitle = value;
                OnPropertyChanged("MaxAccelerationLimitTitle");
            }
        }

        private string _motorSpeedLimitTitle;
        public string MotorSpeedLimitTitle
        {
            get { return _motorSpeedLimitTitle; }
            set
            {
                if (string.Equals(_motorSpeedLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _motorSpeedLimitTitle = value;
                OnPropertyChanged("MotorSpeedLimitTitle");
            }
        }

        private string _maxDecelerationLimitTitle;
        public string MaxDecelerationLimitTitle
        {
            get { return _maxDecelerationLimitTitle; }
            set
            {
                if (string.Equals(_maxDecelerationLimitTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _maxDecelerationLimitTitle = value;
                OnPropertyChanged("MaxDecelerationLimitTitle");
            }
        }

        private string _positionOffsetWindowTitle;
        public string PositionOffsetWindowTitle
        {
            get { return _positionOffsetWindowTitle; }
            set
            {
                if (string.Equals(_positionOffsetWindowTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _positionOffsetWindowTitle = value;
                OnPropertyChanged("PositionOffsetWindowTitle");
            }
        }

        private string _inPlaceWindowTitle;
        public string InPlaceWindowTitle
        {
            get { return _inPlaceWindowTitle; }
            set
            {
                if (string.Equals(_inPlaceWindowTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _inPlaceWindowTitle = value;
                OnPropertyChanged("InPlaceWindowTitle");
            }
        }

        private string _positionOffsetTimeTitle;
        public string PositionOffsetTimeTitle
        {
            get { return _positionOffsetTimeTitle; }
            set
            {
                if (string.Equals(_positionOffsetTimeTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _positionOffsetTimeTitle = value;
                OnPropertyChanged("PositionOffsetTimeTitle");
            }
        }

        private string _inPlaceWindowTimeTitle;
        public string InPlaceWindowTimeTitle
        {
            get { return _inPlaceWindowTimeTitle; }
            set
            {
                if (string.Equals(_inPlaceWindowTimeTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _inPlaceWindowTimeTitle = value;
                OnPropertyChanged("InPlaceWindowTimeTitle");
            }
        }

        /// <summary>
        /// This title pairs with the integer MotorRunningDirection rather than with a text
        /// parameter, which makes it the seventeenth title against sixteen text values.
        /// </summary>
        private string _motorRunningDirectionTitle;
        public string MotorRunningDirectionTitle
        {
            get { return _motorRunningDirectionTitle; }
            set
            {
                if (string.Equals(_motorRunningDirectionTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _motorRunningDirectionTitle = value;
                OnPropertyChanged("MotorRunningDirectionTitle");
            }
        }

        /// <summary>
        /// Unlike the guarded setters above, this setter leaves the comparison, the store and the
        /// notification to ValidatePropertyChanged. Because the field is passed by ref, that method
        /// can write it directly. The getter returns the field untouched, so an empty or
        /// non-numeric string comes back exactly as it was set.
        /// </summary>
        public string TargetPosition
        {
            get { return targetPosition; }
            set { this.ValidatePropertyChanged(ref targetPosition, value); }
        }
        public string Acceleration
        {
            get { return acceleration; }
            set { this.ValidatePropertyChanged(ref acceleration, value); }
        }
        public string MaxSpeed
        {
            get { return maxSpeed; }
            set { this.ValidatePropertyChanged(ref maxSpeed, value); }
        }
        public string Deceleration
        {
            get { return deceleration; }
            set { this.ValidatePropertyChanged(ref deceleration, value); }
        }
        public string TerminateSpeed
        {
            get { return terminateSpeed; }
            set { this.ValidatePropertyChanged(ref terminateSpeed, value); }
        }
        public string EnmergencyStopDeceleration
        {
            get { return enmergencyStopDeceleration; }
            set { this.ValidatePropertyChanged(ref enmergencyStopDeceleration, value); }
        }
        public string MinPositionLimit
        {
            get { return minPositionLimit; }
            set { this.ValidatePropertyChanged(ref minPositionLimit, value); }
        }
        public string MaxSpeedLimit
        {
            get { return maxSpeedLimit; }
            set { this.ValidatePropertyChanged(ref maxSpeedLimit, value); }
        }
        public string MaxPositionLimit
        {
            get { return maxPositionLimit; }
            set { this.ValidatePropertyChanged(ref maxPositionLimit, value); }
        }
        public string MaxAccelerationLimit
        {
            get { return maxAccelerationLimit; }
            set { this.ValidatePropertyChanged(ref maxAccelerationLimit, value); }
        }
        public string MotorSpeedLimit
        {
            get { return motorSpeedLimit; }
            set { this.ValidatePropertyChanged(ref motorSpeedLimit, value); }
        }
        /// <summary>
        /// Same pattern as the other parameter properties; its getter simply spans two lines.
        /// </summary>
        public string MaxDecelerationLimit
        {
            get { return maxDecelerationLimit; 
            }
            set { this.ValidatePropertyChanged(ref maxDecelerationLimit, value); }
        }
        public string PositionOffsetWindow
        {
            get { return positionOffsetWindow; }
            set { this.ValidatePropertyChanged(ref positionOffsetWindow, value); }
        }
        public string InPlaceWindow
        {
            get { return inPlaceWindow; }
            set { this.ValidatePropertyChanged(ref inPlaceWindow, value); }
        }
        public string PositionOffsetTime
        {
            get { return positionOffsetTime; }
            set { this.ValidatePropertyChanged(ref positionOffsetTime, value); }
        }
        public string InPlaceWindowTime
        {
            get { return inPlaceWindowTime; }
            set { this.ValidatePropertyChanged(ref inPlaceWindowTime, value); }
        }

        /// <summary>
        /// Starts at 0. Any int is stored, because this setter does no range check, and an
        /// assignment of the current value raises nothing.
        /// </summary>
        private int _motorRunningDirection;
        public int MotorRunningDirection
        {
            get { return _motorRunningDirection; }
            set
            {
                if (_motorRunningDirection == value)
                {
                    return;
                }

                _motorRunningDirection = value;
                OnPropertyChanged("MotorRunningDirection");
            }
        }

        /// <summary>
        /// Starts false. It is kept separate from MotorRunningDirection, so the number can change
        /// while this flag is false and the other way round.
        /// </summary>
        private bool _isMotorRunningDirectionEnable;
        public bool IsMotorRunningDirectionEnable
        {
            get { return _isMotorRunningDirectionEnable; }
            set
            {
                if (_isMotorRunningDirectionEnable == value)
                {
                    return;
                }

                _isMotorRunningDirectionEnable = value;
                OnPropertyChanged("IsMotorRunningDirectionEnable");
            }
        }


        /// <summary>
        /// OnlineChangePosition and AbsoluteMode are two independent toggles, each starting false.
        /// The class does not link them, so both may be true at once.
        /// </summary>
        private bool _onlineChangePosition;
        public bool OnlineChangePosition
        {
            get { return _onlineChangePosition; }
            set
            {
                if (_onlineChangePosition == value)
                {
                    return;
                }

                _onlineChangePosition = value;
                OnPropertyChanged("OnlineChangePosition");
            }
        }

        private bool _absoluteMode;
        public bool AbsoluteMode
        {
            get { return _absoluteMode; }
            set
            {
                if (_absoluteMode == value)
                {
                    return;
                }

                _absoluteMode = value;
                OnPropertyChanged("AbsoluteMode");
            }
        }
        /// <summary>
        /// Command slots are null until outside code assigns a DelegateCommand. The class only
        /// holds them and raises a notification when one is replaced.
        /// </summary>
        private DelegateCommand command_locate;
        public DelegateCommand LocateCommand
        {
            get { return command_locate; }
            set
            {
                // Object.Equals returns true for the same reference or for two nulls, and false
                // when exactly one side is null. Otherwise it defers to the instance's Equals.
                // Assigning null over null therefore raises nothing, while swapping in a different
                // command raises LocateCommand so bindings pick up the new instance.
                if (Object.Equals(command_locate, value))
                {
                    return;
                }

                command_locate = value;
                OnPropertyChanged("LocateCommand");
            }
        }

        /// <summary>
        /// Same pattern as LocateCommand: it starts null and a notification fires only when the
        /// stored instance changes.
        /// </summary>
        private DelegateCommand command_download;
        public DelegateCommand DownloadCommand
        {
            get { return command_download; }
            set
            {
                if (Object.Equals(command_download, value))
                {
                    return;
                }

                command_download = value;
                OnPropertyChanged("DownloadCommand");
            }
        }
        /// <summary>
        /// Third command slot, with the same null start and the same Object.Equals guard as the two
        /// above.
        /// </summary>
        private DelegateCommand command_save;
        public DelegateCommand SaveCommand
        {
            get { return command_save; }
            set
            {
                if (Object.Equals(command_save, value))
                {
                    return;
                }

                command_save = value;
                OnPropertyChanged("SaveCommand");
            }
        }
    }
}
