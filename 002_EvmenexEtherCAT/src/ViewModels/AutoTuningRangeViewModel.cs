/*
 * Holds the values of a wizard step that sets up a motion range. These are a list of run modes
 * with the chosen index, enable and jog commands, current, start and end positions with a
 * distance, speed and timing integers, and several state flags. The commands arrive through
 * setters; the class builds none of them. Every setter ignores an unchanged value. Velocity and
 * AccTime are the only properties whose change also raises IsTortuialConfigChanged, so other code
 * can tell that these two values were edited.
 */
using System.Collections.Generic;

namespace Evmenex.EtherCAT.ViewModels
{
    public class AutoTuningRangeViewModel : WizardModel
    {
        private List<string> _modes;
        private int _modeIndex;
        private DelegateCommand _enableMotion;
        private DelegateCommand _cw;
        private DelegateCommand _ccw;

        private double _currentPosition;
        private double _startPosition;
        private double _endPosition;
        private double _distance;

        private DelegateCommand _setStartPosition;
        private DelegateCommand _setEndPosition;

        private int _velocity;
        private int _accTime;
        private int _presetRate;
        private int _velocityLimit;
        private bool _blockTuningFail;

        private bool _isMotionEnable;
        private bool _isRuning;
        private bool _isCWEnable;
        private bool _isCCWEnable;
        private bool _isTortuialConfigChanged;

        /// <summary>
        /// The constructor fills Modes with three fixed entries, so ModeIndex 0, 1 and 2 select
        /// back-and-forth motion, one-way motion in the positive direction and one-way motion in
        /// the negative direction. ModeIndex starts at 0, the first entry.
        /// </summary>
        public AutoTuningRangeViewModel()
        {
            Modes = new List<string>();
            Modes.Add("往复运动");
            Modes.Add("单向运动 (正向)");
            Modes.Add("单向运动 (负向)");
        }

        public List<string> Modes
        {
            get
            {
                return _modes;
            }

            set
            {
                // Equals here is object.Equals, which is true only for the same list instance or
                // two nulls, since List<T> does not override equality. A new list with the same
                // entries still counts as a change, and items added to the current list raise no
                // notification.
                if (Equals(Modes, value))
                {
                    return;
                }

                SetProperty(ref _modes, value);
            }
        }

        public int ModeIndex
        {
            get
            {
                return _modeIndex;
            }

            set
            {
                // No bound check: values below 0 or above 2 are stored even though Modes has three
                // entries.
                if (_modeIndex == value)
                {
                    return;
                }

                SetProperty(ref _modeIndex, value);
            }
        }

        public DelegateCommand EnableMotion
        {
            get
            {
                return _enableMotion;
            }

            set
            {
                if (object.Equals(_enableMotion, value))
                {
                    return;
                }

                SetProperty(ref _enableMotion, value);
            }
        }

        public DelegateCommand CW
        {
            get
            {
                return _cw;
            }

            set
            {
                if (object.Equals(_cw, value))
                {
                    return;
                }

                SetProperty(ref _cw, value);
            }
        }

        public DelegateCommand CCW
        {
            get
            {
                return _ccw;
            }

            set
            {
                if (object.Equals(_ccw, value))
                {
                    return;
                }

                SetProperty(ref _ccw, value);
            }
        }

        public double CurrentPosition
        {
            get
            {
                return _currentPosition;
            }

            set
            {
                if (_currentPosition == value)
                {
                    return;
                }

                SetProperty(ref _currentPosition, value);
            }
        }

        /// <summary>
        /// Start and End are backed by _startPosition and _endPosition. No check keeps Start below
        /// End or either value within any range.
        /// </summary>
        public double Start
        {
            get
            {
                return _startPosition;
            }

            set
            {
                if (_startPosition == value)
                {
                    return;
                }

                SetProperty(ref _startPosition, value);
            }
        }

        public double End
        {
            get
            {
                return _endPosition;
            }

            set
            {
                if (_endPosition == value)
                {
                    return;
                }

                SetProperty(ref _endPosition, value);
            }
        }

        /// <summary>
        /// Distance is stored as given; setting Start or End does not recompute it.
        /// </summary>
        public double Distance
        {
            get
            {
                return _distance;
            }

            set
            {
                if (_distance == value)
                {
                    return;
                }

                SetProperty(ref _distance, value);
            }
        }

        public DelegateCommand SetStartPosition
        {
            get
            {
                return _setStartPosition;
            }

            set
            {
                if (Equals(_setStartPosition, value))
                {
                    return;
                }

                SetProperty(ref _setStartPosition, value);
            }
        }

        public DelegateCommand SetEndPosition
        {
            get
            {
                return _setEndPosition;
            }

            set
            {
                if (Equals(_setEndPosition, value))
                {
                    return;
                }

                SetProperty(ref _setEndPosition, value);
            }
        }

        public int Velocity
        {
            get
            {
                return _velocity;
            }

            set
            {
                if (_velocity == value)
                {
                    return;
                }

                // The flag is raised only when SetProperty returns true. Assigning 200 when 200 is
                // already held returns early and leaves the flag alone. Changing 100 to 200 and
                // back to 100 can leave it true, because nothing compares against the first value.
                if (SetProperty(ref _velocity, value))
                {
                    IsTortuialConfigChanged = true;
                }
            }
        }

        public int AccTime
        {
            get
            {
                return _accTime;
            }

            set
            {
                if (_accTime == value)
                {
                    return;
                }

                // Same rule as Velocity: an accepted change to AccTime raises
                // IsTortuialConfigChanged, and only a setter outside this class resets it.
                if (SetProperty(ref _accTime, value))
                {
                    IsTortuialConfigChanged = true;
                }
            }
        }

        /// <summary>
        /// Unlike Velocity and AccTime, PresetRate and VelocityLimit do not raise
        /// IsTortuialConfigChanged.
        /// </summary>
        public int PresetRate
        {
            get
            {
                return _presetRate;
            }

            set
            {
                if (_presetRate == value)
                {
                    return;
                }

                SetProperty(ref _presetRate, value);
            }
        }

        public int VelocityLimit
        {
            get
            {
                return _velocityLimit;
            }

            set
            {
                if (_velocityLimit == value)
                {
                    return;
                }

                SetProperty(ref _velocityLimit, value);
            }
        }

        /// <summary>
        /// Exposed as CanBlockTuningFail but backed by _blockTuningFail; no other member here reads
        /// it.
        /// </summary>
        public bool CanBlockTuningFail
        {
            get
            {
                return _blockTuningFail;
            }

            set
            {
                if (_blockTuningFail == value)
                {
                    return;
                }

                SetProperty(ref _blockTuningFail, value);
            }
        }

        public bool IsMotionEnable
        {
            get
            {
                return _isMotionEnable;
            }

            set
            {
                if (_isMotionEnable == value)
                {
                    return;
                }

                SetProperty(ref _isMotionEnable, value);
            }
        }

        public bool IsRuning
        {
            get
            {
                return _isRuning;
            }

            set
            {
                if (_isRuning == value)
                {
                    return;
                }

                // IsRuning, IsCWEnable, IsCCWEnable and IsTortuialConfigChanged store the field
                // and raise OnPropertyChanged by name themselves instead of calling SetProperty.
                _isRuning = value;
                OnPropertyChanged(nameof(IsRuning));
            }
        }

        public bool IsCWEnable
        {
            get
            {
                return _isCWEnable;
            }

            set
            {
                if (_isCWEnable == value)
                {
                    return;
                }

                _isCWEnable = value;
                OnPropertyChanged(nameof(IsCWEnable));
            }
        }

        public bool IsCCWEnable
        {
            get
            {
                return _isCCWEnable;
            }

            set
            {
                if (_isCCWEnable == value)
                {
                    return;
                }

                _isCCWEnable = value;
                OnPropertyChanged(nameof(IsCCWEnable));
            }
        }

        /// <summary>
        /// Velocity and AccTime set this to true, and nothing in this class sets it back to false.
        /// Code that applies those values must clear the flag itself to detect the next edit.
        /// </summary>
        public bool IsTortuialConfigChanged
        {
            get
            {
                return _isTortuialConfigChanged;
            }

            set
            {
                if (_isTortuialConfigChanged == value)
                {
                    return;
                }

                _isTortuialConfigChanged = value;
                OnPropertyChanged(nameof(IsTortuialConfigChanged));
            }
        }
    }
}
