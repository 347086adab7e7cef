/*
 * Holds the bindable values of one wizard step: a progress figure, error and message text, a cost,
 * a stop command and two state flags. Nothing here computes or checks them; other code sets them
 * and a view reads them. Every setter first compares the new value with the stored one and returns
 * early when they match, so assigning the same value again does nothing. A changed value goes
 * through the inherited SetProperty, except IsComplete, which stores the field and raises
 * OnPropertyChanged by name itself.
 */
namespace Evmenex.EtherCAT.ViewModels
{
    public class AutoTuningOperationViewModel : WizardModel
    {
        private double _progress;
        private string _error;
        private string _message;
        private double _cost;
        private DelegateCommand _estop;
        private bool _isRuning;
        private bool _isComplete;

        /// <summary>
        /// The constructor sets nothing, so until assigned Progress and Cost are 0, both flags are
        /// false, and Error, Message and EStop are null.
        /// </summary>
        public AutoTuningOperationViewModel()
        {

        }

        public double Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                if (_progress == value)
                {
                    return;
                }

                SetProperty(ref _progress, value);
            }
        }

        public string Error
        {
            get
            {
                return _error;
            }

            set
            {
                // Ordinal comparison: "Fault" and "fault" count as different values, and null
                // against null counts as equal, so clearing an Error that is already null does
                // nothing.
                if (System.StringComparer.Ordinal.Equals(_error, value))
                {
                    return;
                }

                SetProperty(ref _error, value);
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                if (System.StringComparer.Ordinal.Equals(_message, value))
                {
                    return;
                }

                SetProperty(ref _message, value);
            }
        }

        public double Cost
        {
            get
            {
                return _cost;
            }

            set
            {
                if (_cost == value)
                {
                    return;
                }

                SetProperty(ref _cost, value);
            }
        }

        public DelegateCommand EStop
        {
            get
            {
                return _estop;
            }

            set
            {
                // object.Equals is true for the same instance or for two nulls, so assigning the
                // current command again is ignored.
                if (object.Equals(_estop, value))
                {
                    return;
                }

                SetProperty(ref _estop, value);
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

                SetProperty(ref _isRuning, value);
            }
        }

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
