/*
 * Holds nine text values for one view (a control word, a status word, a position offset, and
 * actual and command position, speed and torque) and tells bound listeners when any of them
 * changes. Every property follows the same path. The setter compares the new string with the
 * stored one and returns if they match. Otherwise it stores the new string and calls
 * OnPropertyChanged with the property's name, which forwards the event to any PropertyChanged
 * subscribers. No value is parsed, range-checked or converted, so whatever text a caller writes is
 * exactly what a getter returns.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
namespace Evmenex.EtherCAT.ViewModels
{
    public class ControlWordStatusWordViewModel:INotifyPropertyChanged
    {
        /// <summary>
        /// All nine backing fields start as null because the empty constructor sets none of them,
        /// so every getter returns null until its setter has run once.
        /// </summary>
        private string _controlWord;
        private string _statusWord;
        private string _positionOffset;
        private string _actualPosition;
        private string _actualSpeed;
        private string _actualTorque;
        private string _commandPosition;
        private string _commandSpeed;
        private string _commandTorque;
        public ControlWordStatusWordViewModel()
        {
        }

        public string ControlWord
        {
            get => this._controlWord;
            set
            {
                // The static string.Equals compares ordinally and treats two nulls as equal, so
                // writing null over an unset value raises nothing. Because the values are compared
                // as text, writing "12.0" over "12" counts as a change and does raise an event.
                if (string.Equals(this._controlWord, value))
                    return;
                this._controlWord = value;
                // The value is stored before the event is raised, so a handler that reads
                // ControlWord during notification already sees the new text.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ControlWord)));
            }
        }

        public string StatusWord
        {
            get => this._statusWord;
            set
            {
                if (string.Equals(this._statusWord, value))
                    return;
                this._statusWord = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StatusWord)));
            }
        }

        /// <summary>
        /// PositionOffset is held as text like the rest; no arithmetic links it to ActualPosition
        /// or CommandPosition anywhere in this class.
        /// </summary>
        public string PositionOffset
        {
            get => this._positionOffset;
            set
            {
                if (string.Equals(this._positionOffset, value))
                    return;
                this._positionOffset = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PositionOffset)));
            }
        }

        public string ActualPosition
        {
            get => this._actualPosition;
            set
            {
                if (string.Equals(this._actualPosition, value))
                    return;
                this._actualPosition = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActualPosition)));
            }
        }

        public string ActualSpeed
        {
            get => this._actualSpeed;
            set
            {
                if (string.Equals(this._actualSpeed, value))
                    return;
                this._actualSpeed = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActualSpeed)));
            }
        }

        public string ActualTorque
        {
            get => this._actualTorque;
            set
            {
                if (string.Equals(this._actualTorque, value))
                    return;
                this._actualTorque = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ActualTorque)));
            }
        }

        public string CommandPosition
        {
            get => this._commandPosition;
            set
            {
                if (string.Equals(this._commandPosition, value))
                    return;
                this._commandPosition = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CommandPosition)));
            }
        }

        public string CommandSpeed
        {
            get => this._commandSpeed;
            set
            {
                if (string.Equals(this._commandSpeed, value))
                    return;
                this._commandSpeed = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CommandSpeed)));
            }
        }

        public string CommandTorque
        {
            get => this._commandTorque;
            set
            {
                if (string.Equals(this._commandTorque, value))
                    return;
                this._commandTorque = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(CommandTorque)));
            }
        }

        /// <summary>
        /// The field: target puts the attribute on the delegate field behind the event rather than
        /// on the event itself, so serializers that honour NonSerialized leave the subscriber list
        /// out.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The ?. operator reads the delegate once and does nothing when there are no
            // subscribers. Handlers run synchronously inside the setter that raised them, before
            // that setter returns.
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
