/*
 * Holds the choices of a wizard step as separate flags and values: three response levels, two
 * modes, three unit options, an integer range and a unit text. Each setter returns early on an
 * unchanged value and otherwise passes the new one to the inherited SetProperty. The class only
 * stores what it is given: it derives no field from another and checks no range.
 */
using Evmenex.EtherCAT.Models;
using System;

namespace Evmenex.EtherCAT.ViewModels
{
    public class AutoTuningPresetViewModel : WizardModel
    {
        /// <summary>
        /// The three response flags are independent, and setting one to true does not clear the
        /// others. Any code that treats them as a choice of exactly one must clear the rest itself.
        /// </summary>
        private bool _highResponse;
        private bool _middleResponse;
        private bool _lowResponse;

        /// <summary>
        /// As with the response flags, nothing links PositionMode and TraceMode, so both can be
        /// true or both false.
        /// </summary>
        private bool _positionMode;
        private bool _traceMode;

        /// <summary>
        /// The three unit flags and the Unit text are stored separately: changing a flag does not
        /// update Unit, and setting Unit does not touch the flags.
        /// </summary>
        private bool _encoderUnit;
        private bool _commandUnit;
        private bool _rpmUnit;

        private int _range;
        private string _unit;

        public AutoTuningPresetViewModel()
        {
        }

        public bool HighResponse
        {
            get
            {
                return _highResponse;
            }

            set
            {
                if (_highResponse == value)
                {
                    return;
                }

                SetProperty(ref _highResponse, value);
            }
        }

        public bool MiddleResponse
        {
            get
            {
                return _middleResponse;
            }

            set
            {
                if (_middleResponse == value)
                {
                    return;
                }

                SetProperty(ref _middleResponse, value);
            }
        }

        public bool LowResponse
        {
            get
            {
                return _lowResponse;
            }

            set
            {
                if (_lowResponse == value)
                {
                    return;
                }

                SetProperty(ref _lowResponse, value);
            }
        }

        public bool PositionMode
        {
            get
            {
                return _positionMode;
            }

            set
            {
                if (_positionMode == value)
                {
                    return;
                }

                SetProperty(ref _positionMode, value);
            }
        }

        public bool TraceMode
        {
            get
            {
                return _traceMode;
            }

            set
            {
                if (_traceMode == value)
                {
                    return;
                }

                SetProperty(ref _traceMode, value);
            }
        }

        public bool EncoderUnit
        {
            get
            {
                return _encoderUnit;
            }

            set
            {
                if (_encoderUnit == value)
                {
                    return;
                }

                SetProperty(ref _encoderUnit, value);
            }
        }

        public bool CommandUnit
        {
            get
            {
                return _commandUnit;
            }

            set
            {
                if (_commandUnit == value)
                {
                    return;
                }

                SetProperty(ref _commandUnit, value);
            }
        }

        public bool RpmUnit
        {
            get
            {
                return _rpmUnit;
            }

            set
            {
                if (_rpmUnit == value)
                {
                    return;
                }

                SetProperty(ref _rpmUnit, value);
            }
        }



        /// <summary>
        /// Range accepts any int, including 0 and negative values, with no bound check.
        /// </summary>
        public int Range
        {
            get
            {
                return _range;
            }

            set
            {
                if (_range == value)
                {
                    return;
                }

                SetProperty(ref _range, value);
            }
        }

        public string Unit
        {
            get
            {
                return _unit;
            }

            set
            {
                // Ordinal, case-sensitive comparison, so a change only in letter case still counts
                // as a new value.
                if (string.Equals(_unit, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _unit, value);
            }
        }
    }
}
