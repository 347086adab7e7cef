/*
 * Holds the figures shown after a run, plus a completion flag. The figures are in-place count and
 * time, overshoot, shake count, maximum current and maximum velocity, all stored as integers. The
 * values are only stored, and none is derived from another. Setters ignore an unchanged value, and
 * IsComplete raises OnPropertyChanged itself instead of calling SetProperty.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    public class AutoTuningResultViewModel : WizardModel
    {
        private int _inplaceCount;
        private int _inplaceTime;
        private int _overshoot;
        private int _shakeCount;
        private int _maxCurrent;
        private int _maxVelocity;
        private bool _isComplete;

        /// <summary>
        /// Nothing is set here, so every number reads 0 and IsComplete is false until assigned. A
        /// result that was never filled therefore shows zeros.
        /// </summary>
        public AutoTuningResultViewModel()
        {
        }

        public int InPlaceCount
        {
            get
            {
                return _inplaceCount;
            }

            set
            {
                if (_inplaceCount == value)
                {
                    return;
                }

                // An update that repeats the same count returns before SetProperty and produces no
                // change.
                SetProperty(ref _inplaceCount, value);
            }
        }

        public int InPlaceTime
        {
            get
            {
                return _inplaceTime;
            }

            set
            {
                if (_inplaceTime == value)
                {
                    return;
                }

                SetProperty(ref _inplaceTime, value);
            }
        }

        public int Overshoot
        {
            get
            {
                return _overshoot;
            }

            set
            {
                if (_overshoot == value)
                {
                    return;
                }

                SetProperty(ref _overshoot, value);
            }
        }

        public int ShakeCount
        {
            get
            {
                return _shakeCount;
            }

            set
            {
                if (_shakeCount == value)
                {
                    return;
                }

                SetProperty(ref _shakeCount, value);
            }
        }

        public int MaxCurrent
        {
            get
            {
                return _maxCurrent;
            }

            set
            {
                if (_maxCurrent == value)
                {
                    return;
                }

                SetProperty(ref _maxCurrent, value);
            }
        }
        public int MaxVelocity
        {
            get
            {
                return _maxVelocity;
            }

            set
            {
                if (_maxVelocity == value)
                {
                    return;
                }

                SetProperty(ref _maxVelocity, value);
            }
        }

        /// <summary>
        /// Assigning the same flag twice is ignored, so listeners see only the switch from false to
        /// true or from true to false.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }

            set
            {
                if (_isComplete == value)
                {
                    return;
                }

                _isComplete = value;
                OnPropertyChanged(nameof(IsComplete));
            }
        }
    }
}
