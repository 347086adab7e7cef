/*
 * Holds the bindable state of a second motion-parameter panel built on the same pattern as
 * PPViewModel. It keeps ten parameter values as raw text, nine display titles and six status and
 * selection flags. It also keeps a motion-mode number, a direction number with its enable flag,
 * and six command slots. Setters written out here skip unchanged values and otherwise store the
 * value and call OnPropertyChanged. The parameter setters delegate to ModelBase's
 * ValidatePropertyChanged with the field passed by reference. InPlaceWindow and InPlaceWindowTime
 * have no title property here.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    public class PVViewModel : ModelBase
    {
        /// <summary>
        /// Backing text for the ten parameter properties. They start as null and change only
        /// through ValidatePropertyChanged, which receives each one by reference.
        /// </summary>
        private string targetSpeed;
        private string acceleration;
        private string deceleration;
        private string enmergencyStopDeceleration;
        private string maxAccelerationLimit;
        private string maxSpeedLimit;
        private string maxDecelerationLimit;
        private string motorSpeedLimit;
        private string inPlaceWindow;
        private string inPlaceWindowTime;
        /// <summary>
        /// Starts true, unlike every other flag here, so a binding sees support as enabled until
        /// something sets it false.
        /// </summary>
        private bool _IsSupport = true;
        public bool IsSupport
        {
            get { return _IsSupport; }
            set
            {
                // Returning early on an equal value keeps a repeated assignment from raising
                // another notification, for example when a two-way binding writes the same value
                // back.
                if (_IsSupport == value)
                {
                    return;
                }

                _IsSupport = value;
                OnPropertyChanged("IsSupport");
            }
        }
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
        /// Starts at 0 and accepts any int, because this setter does no range check. What each
        /// number means is decided outside this class.
        /// </summary>
        private int _MotionMode;
        public int MotionMode
        {
            get { return _MotionMode; }
            set
            {
                if (_MotionMode == value)
                {
                    return;
                }

                _MotionMode = value;
                OnPropertyChanged("MotionMode");
            }
        }
        /// <summary>
        /// First of four status flags: ArrivalTarget, CommandSpeedIsZero, InternalLimit and Fault.
        /// All start false, and nothing in this class sets or combines them.
        /// </summary>
        private bool _ArrivalTarget;
        public bool ArrivalTarget
        {
            get { return _ArrivalTarget; }
            set
            {
                if (_ArrivalTarget == value)
                {
                    return;
                }

                _ArrivalTarget = value;
                OnPropertyChanged("ArrivalTarget");
            }
        }
        private bool _CommandSpeedIsZero;
        public bool CommandSpeedIsZero
        {
            get { return _CommandSpeedIsZero; }
            set
            {
                if (_CommandSpeedIsZero == value)
                {
                    return;
                }

                _CommandSpeedIsZero = value;
                OnPropertyChanged("CommandSpeedIsZero");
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
        /// Title text for each labelled parameter. It is null until assigned and independent of the
        /// value it labels.
        /// </summary>
        private string _targetSpeedTitle;
        public string TargetSpeedTitle
        {
            get { return _targetSpeedTitle; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as new
                // text and raises a notification. Null replaced by null does not.
                if (string.Equals(_targetSpeedTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _targetSpeedTitle = value;
                OnPropertyChanged("TargetSpeedTitle");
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

        /// <summary>
        /// This title labels the integer MotorRunningDirection rather than one of the text
        /// parameters.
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
        /// The store and the notification are handed to ValidatePropertyChanged, with the field
        /// passed by ref so that method can write it. The getter returns the raw text with no
        /// parsing, so "abc" set here comes back as "abc".
        /// </summary>
        public string TargetSpeed
        {
            get { return targetSpeed; }
            set { this.ValidatePropertyChanged(ref targetSpeed, value); }
        }
        public string Acceleration
        {
            get { return acceleration; }
            set { this.ValidatePropertyChanged(ref acceleration, value); }
        }
        public string Deceleration
        {
            get { return deceleration; }
            set { this.ValidatePropertyChanged(ref deceleration, value); }
        }
        public string EnmergencyStopDeceleration
        {
            get { return enmergencyStopDeceleration; }
            set { this.ValidatePropertyChanged(ref enmergencyStopDeceleration, value); }
        }
        public string MaxAccelerationLimit
        {
            get { return maxAccelerationLimit; }
            set { this.ValidatePropertyChanged(ref maxAccelerationLimit, value); }
        }
        public string MaxSpeedLimit
        {
            get { return maxSpeedLimit; }
            set { this.ValidatePropertyChanged(ref maxSpeedLimit, value); }
        }
        public string MaxDecelerationLimit
        {
            get { return maxDecelerationLimit; }
            set { this.ValidatePropertyChanged(ref maxDecelerationLimit, value); }
        }
        public string MotorSpeedLimit
        {
            get { return motorSpeedLimit; }
            set { this.ValidatePropertyChanged(ref motorSpeedLimit, value); }
        }
        public string InPlaceWindow
        {
            get { return inPlaceWindow; }
            set { this.ValidatePropertyChanged(ref inPlaceWindow, value); }
        }
        public string InPlaceWindowTime
        {
            get { return inPlaceWindowTime; }
            set { this.ValidatePropertyChanged(ref inPlaceWindowTime, value); }
        }

        /// <summary>
        /// Starts at 0. Any int is stored without a range check, and an unchanged value raises
        /// nothing.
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
        /// Starts false and is stored separately from MotorRunningDirection. This class never ties
        /// the two together.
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
        /// Six command slots follow: CW, CCW, StopCW, Run, Download and Save. Each starts null
        /// until outside code assigns it, and the class never executes them itself.
        /// </summary>
        private DelegateCommand command_cw;
        public DelegateCommand CWCommand
        {
            get { return command_cw; }
            set
            {
                // Object.Equals treats two nulls or the same reference as equal, treats exactly
                // one null as unequal, and otherwise calls the instance's Equals. Only a real
                // replacement raises CWCommand.
                if (Object.Equals(command_cw, value))
                {
                    return;
                }

                command_cw = value;
                OnPropertyChanged("CWCommand");
            }
        }

        private DelegateCommand command_ccw;
        public DelegateCommand CCWCommand
        {
            get { return command_ccw; }
            set
            {
                if (Object.Equals(command_ccw, value))
                {
                    return;
                }

                command_ccw = value;
                OnPropertyChanged("CCWCommand");
            }
        }
        /// <summary>
        /// Same guard as the other command slots: the notification is raised only when a different
        /// instance is stored.
        /// </summary>
        private DelegateCommand command_stopCW;
        public DelegateCommand StopCWCommand
        {
            get { return command_stopCW; }
            set
            {
                if (Object.Equals(command_stopCW, value))
                {
                    return;
                }

                command_stopCW = value;
                OnPropertyChanged("StopCWCommand");
            }
        }
        private DelegateCommand command_run;
        public DelegateCommand RunCommand
        {
            get { return command_run; }
            set
            {
                if (Object.Equals(command_run, value))
                {
                    return;
                }

                command_run = value;
                OnPropertyChanged("RunCommand");
            }
        }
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
